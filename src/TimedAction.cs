using System;
using UnityEngine;

public class TimedAction
{
    private float timeLeft;
    
    private float _timerMaxValue = 120;

    private bool _bTimerOn = true;

    public TimedAction (float fTime)
    {
        SetTimer(fTime);
        Debug.Log("Timer constructed with time: " + fTime);
    }

    ~TimedAction()
    {
        _bTimerOn = false;
    }

    /// <summary>
    /// Raised when the timer runs out.
    /// </summary>
    public event Action ActionFinishedTimer;

    public bool IsTimerOn { get { return _bTimerOn; } }

    public void ResetTimer()
    {
        timeLeft = _timerMaxValue;
    }

    public void EnableTimer(bool bValue)
    {
        _bTimerOn = bValue;
    }

    public void SetTimer(float fTime)
    {
        _timerMaxValue = fTime;
        timeLeft = _timerMaxValue;
        _bTimerOn = true;
    }

    public void SetAdditionalTime(float fTime)
    {
        // This replaces the remaining time rather than adding to it, and the max value stays
        // unchanged.
        timeLeft = fTime;
        _bTimerOn = true;
    }

    public void UpdateTimer()
    {
        if (_bTimerOn)
        {
            // Unscaled time keeps the countdown running while timeScale is 0.
            timeLeft -= Time.unscaledDeltaTime;
            // The event fires only after time drops below zero, once per expiry.
            if (timeLeft < 0)
            {
                TimerAction();    
            }
        }
        
    }

    void TimerAction()
    {
        // The timer is refilled to its max but stays off until EnableTimer or SetTimer is called,
        // also from a subscriber below.
        ResetTimer();
        _bTimerOn = false;

        if (ActionFinishedTimer != null) // check if there was a subscriber to event
        {
            ActionFinishedTimer(); // fire the event
        }
    }
}
