/*
 * Rations the bucket fill tool: each fill costs one count kept in ObscuredPrefs, while an active
 * subscription makes fills free and hides the counter. Awake takes the toggle, counter text and
 * plus icon from UI.Instance, so UI must be ready first, and it registers the static Instance used
 * by RefillBucket and TurnOffBucket. Turning the toggle on with no fills left shows the
 * out-of-colors popup and switches the toggle back off. UseFill spends a count, refreshes the
 * counter and raises OnBucketUsedEvt with the scene and category from UI.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using UnityEngine;
using UnityEngine.UI;

public class BucketFill : MonoBehaviour
{
    public Toggle IsFillActive;
    private Text bucketCounter;
    private Image bucketPlus;
    private GameObject counterParent;

    private Animator animator;

    private bool isSubscribed;

    private const string CURRENT_FILLS_KEY = "CurrentFillsKey";

    /// <summary>
    /// Stored in ObscuredPrefs. When the key is missing, MaxFills is read at that moment, so a new
    /// install starts with MaxFills (bucket_use_count of the remote config).
    /// </summary>
    public static int CurrentFills
    {
        get
        {
            return ObscuredPrefs.GetInt(CURRENT_FILLS_KEY, MaxFills);
        }
        set
        {
            ObscuredPrefs.SetInt(CURRENT_FILLS_KEY, value);
        }
    }

    public static int MaxFills = 5;

    private static BucketFill Instance;

    private void Awake()
    {
        Instance = this;

        isSubscribed = VoxelPainterIAPs.GetSubscriptionState() == VoxelPainterIAPs.SubscriptionState.active;
        
        IsFillActive = UI.Instance._BucketToggle;
        bucketCounter = UI.Instance.BucketCounter;
        bucketPlus = UI.Instance.BucketPlus;
        counterParent = bucketCounter.transform.parent.gameObject;
        IsFillActive.onValueChanged.AddListener(OnFillActiveClick);
        animator = IsFillActive.GetComponent<Animator>();
        UpdateCounter();
    }

    private void OnDestroy()
    {
        Instance = null;
    }
    private void OnDisable()
    {
        // Switching the toggle off on disable also plays the deselect animation, so the tool is
        // not left armed while hidden.
        IsFillActive.isOn = false;
        Instance.animator.SetBool("Selected", false);
        Instance.animator.SetTrigger("Animate");
    }

    private void ShowOutOfColorsPopup()
    {
        PopupsController.Instance.ShowOutOfColorsPopup();
    }

    private void UpdateCounter()
    {
        // The subscription state is read again on each refresh, so a subscription bought after
        // Awake also hides the counter and stops UseFill from counting.
        isSubscribed = VoxelPainterIAPs.GetSubscriptionState() == VoxelPainterIAPs.SubscriptionState.active;
        if (isSubscribed)
        {
            bucketPlus.gameObject.SetActive(false);
            counterParent.SetActive(false);
            return;
        }

        bucketCounter.text = CurrentFills.ToString();

        // At zero fills the counter gives way to the plus icon and the toggle is forced off.
        if (CurrentFills <= 0)
        {
            bucketPlus.gameObject.SetActive(true);
            counterParent.SetActive(false);

            IsFillActive.isOn = false;
        }
        else
        {
            bucketPlus.gameObject.SetActive(false);
            counterParent.SetActive(true);
        }
    }

    public void OnFillActiveClick(bool isOn)
    {
        // The animation runs for both states before the subscription check, so subscribers still
        // see the toggle animate.
        VoxelColorController.Instance.KillFlickerColorCoroutine();
        if (isOn)
        {
            UI.Instance.DisableColorButtonAnimation();
            VoxelColorController.SetDefaultColor();
            animator.SetBool("Selected", true);
            animator.SetTrigger("Animate");
        }
        else
        {
            animator.SetBool("Selected", false);
            animator.SetTrigger("Animate");
        }
        if (isSubscribed) return;

        if(isOn)
        {
            if (CurrentFills > 0)
            {
                IsFillActive.isOn = true;
            }
            else
            {
                ShowOutOfColorsPopup();
                
                IsFillActive.isOn = false;
            }
        }
        else
        {
            if (CurrentFills < 0)
            {
                ShowOutOfColorsPopup();
            }
        }
    }


    public bool UseFill()
    {
        if(isSubscribed)
        {
            return true;
        }

        if (CurrentFills > 0)
        {
            // Example: with 1 fill left this writes 0 and shows the popup, then UpdateCounter
            // swaps the counter for the plus icon and turns the toggle off; the call still returns
            // true because this fill was spent.
            CurrentFills--;

            if (CurrentFills == 0)
            {
                ShowOutOfColorsPopup();
            }

            UpdateCounter();

            if (OnBucketUsedEvt != null)
            {
                OnBucketUsedEvt.Invoke(UI.SceneToLoad, UI.CategoryToLoad);
            }

            return true;
        }
        else
        {
            ShowOutOfColorsPopup();
            return false;
        }
    }

    public static event Action<string, string> OnBucketUsedEvt;

    public static void RefillBucket()
    {
        // Refills to the current MaxFills, then, if a BucketFill exists, redraws the counter and
        // runs the toggle-on path, which for a non-subscriber turns the toggle on when MaxFills is
        // above zero.
        CurrentFills = MaxFills;
        if (Instance)
        {
            Instance.UpdateCounter();
            Instance.OnFillActiveClick(true);
        }
    }

    public static void TurnOffBucket()
    {
        // Relies on Instance set by Awake; when the toggle was on, setting isOn makes the listener
        // run OnFillActiveClick(false).
        Instance.IsFillActive.isOn = false;
    }
}
