/*
 * Maps the Escape key, which Unity also raises for the Android back button, to a back action
 * chosen by the screen UI reports as open. The main menu asks to exit, the game returns to the
 * gallery, the shop closes, the sub menu reopens drawings and a popup closes the newest one. Each
 * handler is a thin call into UI, CustomPanelsController or PopupsController, and UI owns the
 * screen state being checked.
 */
using Galnovia.Helpers;
using UnityEngine;

public class BackButtonLogic : MonoBehaviour
{
    void Update()
    {
        // Polled once per frame; GetKeyDown is true only on the frame the key goes down, so
        // holding it triggers one action.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            switch (UI.Instance.CurrentOpenedScreen)
            {
                case UI.ScreenType.MainMenu:
                    OpenExitPanel();

                    break;
                case UI.ScreenType.Ingame:
                    QuitToGallery();
                    break;
                // Back is ignored while the exit popup or an Others screen is open, so a second
                // press does not stack another exit panel.
                case UI.ScreenType.ExitPopup:
                    break;
                case UI.ScreenType.ShopScreen:
                    HideShopPopup();
                    break;
                case UI.ScreenType.Others:
                    break;
                case UI.ScreenType.SubMenuAll:
                    OpenDrawings();
                    break;
                case UI.ScreenType.Popup:
                    ClosePopups();
                    break;

                default:
                    break;
            }
        }

    }

    private void OpenExitPanel()
    {
        // Confirm quits the application; cancel only hides the panel again.
        MonoSingleton<CustomPanelsController>.instance.Evt_ShowCustomPanel(PopupType.Default, null, "Do you wish to exit the app?", Application.Quit, MonoSingleton<CustomPanelsController>.instance.HidePopupPanel, true);
    }

    void AndroidCallHideToBackground()
    {
        // Gets the running Android activity through UnityPlayer and asks it to move its task to
        // the background instead of closing.
        AndroidJavaObject currentActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
        currentActivity.Call<bool>("moveTaskToBack", true);
    }
    void QuitToGallery()
    {
        UI.Instance.Evt_BackToMenuButton(true);
    }
    void OpenDrawings()
    {
        UI.Instance.OpenDrawings(false);
    }

    void HideShopPopup()
    {
        MonoSingleton<CustomPanelsController>.instance.HidePopupPanel();
        UI.Instance.Evt_CloseShopScreen();
    }

    private void ClosePopups()
    {
        PopupsController.Instance.CloseLastPopup();
    }
}
