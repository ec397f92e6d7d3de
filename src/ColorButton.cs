/*
 * Drives one palette button, which is either a numbered colour swatch or the eraser. Each setup
 * method adds a click listener every time it runs, so setting up the same button twice adds a
 * second listener. Clicking a colour makes it the chosen colour, turns the bucket off and gives
 * this button's animator to the UI. Clicking the eraser clears the selection and the button
 * animation. When the button is re-enabled, it replays its animation if it was clicked and its
 * colour is still the chosen one.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorButton : MonoBehaviour
{
    [SerializeField] Image _ButtonImage;
    [SerializeField] Text _NumberText;
    [SerializeField] Button _Button;
    [SerializeField] Animator _Animator;
    [SerializeField] Image _ButtonIcon;
    [SerializeField] Image _ButtonCheck;

    /// <summary>
    /// Null for the eraser. OnEnable compares it with VoxelColorController.ChosenColor.
    /// </summary>
    Color? buttonChosenColor;

    public Color? ButtonAssignedColor
    {
        get
        {
            return buttonChosenColor;
        }
    }

    public bool IsColorDone
    {
        // The done state is not stored separately; it is read from the check mark's active flag,
        // which ColorDone sets.
        get { return _ButtonCheck.gameObject.activeSelf; }
    }

    public void SetupButton(string numberText, Color color, Color colorChosen)
    {
        _ButtonImage.color = color;
        _ButtonCheck.gameObject.SetActive(false);
        _NumberText.gameObject.SetActive(true);
        _NumberText.text = numberText;
        buttonChosenColor = colorChosen;
        // The listener captures colorChosen, the value sent to the colour controller; color only
        // tints the swatch.
        _Button.onClick.AddListener(() => OnButtonColorClicked(colorChosen)); 
    }

    public void SetupEraser()
    {
        _ButtonImage.color = Color.red;
        _NumberText.enabled = false;
        _ButtonIcon.gameObject.SetActive(true);
        _ButtonCheck.gameObject.SetActive(false);
        buttonChosenColor = null;
        _Button.onClick.AddListener(() => OnEraserClicked());
    }

    public void OnButtonColorClicked(Color color, bool zoomIn=true, bool forceNewAnimator=false, bool bEnableButton=true)
    {
        VoxelColorController.SetChosenColor(color);
        BucketFill.TurnOffBucket();
        // Set here and never cleared in this class, so the colour comparison in OnEnable decides
        // whether the selection still holds.
        _isActive = true;
        UI.Instance.LastColorButtonAnimator(_Animator, forceNewAnimator);
    }

    private void OnEraserClicked()
    {
        UI.Instance.Evt_ClearButtonPressed();
        VoxelColorController.SetNoColorSelected();
        UI.Instance.DisableColorButtonAnimation();
        BucketFill.TurnOffBucket();
        SoundManager.Instance.PlayOKSound();
    }

    public void ColorDone(bool bValue)
    {
        // The check mark and the number are shown one at a time: true shows the check and hides
        // the number.
        _ButtonCheck.gameObject.SetActive(bValue);
        _NumberText.gameObject.SetActive(!bValue);
    }

    public void TriggerNewAnimation()
    {
        _Animator.SetTrigger("FinishedColor");
    }
    
    bool _isActive = false;

    void OnEnable()
    {
        // Only while its colour is still the chosen one: another colour, the eraser or the bucket
        // deselected it.
        if(_isActive && buttonChosenColor == VoxelColorController.ChosenColor)
        {
            UI.Instance.LastColorButtonAnimator(_Animator);
            SoundManager.Instance.PlayOKSound();
        }
        

    }
}
