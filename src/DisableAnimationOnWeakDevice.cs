/*
 * Disables the given animator at startup when reported system memory is below 900 MB.
 */
using UnityEngine;

public class DisableAnimationOnWeakDevice : MonoBehaviour {

    [SerializeField]
    private Animator _Animator;

    private void Awake()
    {
        if(SystemInfo.systemMemorySize < 900)
        {
            _Animator.enabled = false;
        }
        
    }

}
