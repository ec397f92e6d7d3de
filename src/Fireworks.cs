/*
 * Celebrates a finished scene once per scene. The first StartFireworks for the current scene runs
 * the celebration and stores a PlayerPrefs key built from the scene name; later calls go straight
 * to the share section. The celebration locks camera movement and rotation, waits a second, spawns
 * the firework prefabs in front of the camera and plays a fanfare. It then triggers the share
 * button animation and waits for the replay manager's rotation. Finally it unlocks rotation, shows
 * sharing and takes a screenshot. ResetCelebration deletes the key so the scene can celebrate
 * again.
 */
using Fabric.Crashlytics;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Fireworks : MonoBehaviour
{
    private const string CELEBRATE_KEY = "HasBeenCelebrated.";

    [SerializeField] GameObject[] _Fireworks;
    [SerializeField] AudioClip[] _FireworksSFX;
    [SerializeField] AudioClip _Fanfare;
    [SerializeField] Animator _ButtonAnim;

    public static void ResetCelebration()
    {
        string key = CELEBRATE_KEY + UI.Instance.CurrentScene;
        PlayerPrefs.DeleteKey(key);
    }

    public void StartFireworks()
    {
        string key = CELEBRATE_KEY + UI.Instance.CurrentScene;

        if (!PlayerPrefs.HasKey(key))
        {
            StartCoroutine(FireworksCoroutine());
            // The key is written as soon as the coroutine starts, so the scene counts as
            // celebrated even if the sequence is cut short.
            PlayerPrefs.SetInt(key, 1);
        } else
        {
            UI.Instance.ShowShareSection();
        }

        ReplayManager.ResetCameraPostion();

    }

    IEnumerator FireworksCoroutine()
    {
        if(UI.Instance.currentPaintedScriptable)
            Crashlytics.Log("[Fireworks] Opening: " + UI.Instance.currentPaintedScriptable.ImageName);
        else
            Crashlytics.Log("[Fireworks] Trying to open UNKNOWN scene");

        if (ReplayManager.Instance)
        {
            ReplayManager.Instance.DisableCameraMovement();
        }

        if(VoxelColorController.Instance)
            VoxelColorController.Instance.RotationLocked = true;


        yield return new WaitForSeconds(1);
        // If any of these is missing, the fireworks and fanfare are skipped, but the button
        // animation, rotation and screenshot still run.
        if (_Fireworks != null && _FireworksSFX != null && SoundManager.Instance && _Fanfare)
        {
            for (int i = 0; i < _Fireworks.Length; i++)
            {
                GameObject fw = _Fireworks[i];

                // Only even indices play a sound: 5 prefabs give sounds at 0, 2 and 4.
                if (i % 2 == 0 && _FireworksSFX.Length > 0)
                {
                    AudioSource.PlayClipAtPoint(_FireworksSFX[Random.Range(0, _FireworksSFX.Length)], SoundManager.Instance.transform.position, 0.3f);
                }
                
                // Each firework spawns 10 units ahead of the camera, shifted up to 5 units right
                // or left and up or down, at a uniform scale between 3 and 4.
                GameObject go = Instantiate(fw, Camera.main.transform.position + Camera.main.transform.forward * 10.0f + Camera.main.transform.right * Random.Range(-5f, 5f) + Camera.main.transform.up * Random.Range(-5f, 5f), Quaternion.identity);
                go.transform.localScale = Vector3.one * (3 +  Random.value);
                yield return new WaitForSeconds(Random.Range(0.3f, 0.6f));
            }

            AudioSource.PlayClipAtPoint(_Fanfare, SoundManager.Instance.transform.position, 0.5f);
        }

        if (_ButtonAnim)
        {
            _ButtonAnim.SetTrigger("Play");
        }
        else
        {
            Debug.Log("There is no animation on share button!");
        }

        if (ReplayManager.Instance)
        {
            // Waits for the three-unit rotation to finish before rotation is unlocked.
            yield return ReplayManager.Instance.StartCoroutine(ReplayManager.Instance.Rotate(3, false));
        }

        if (VoxelColorController.Instance)
            VoxelColorController.Instance.RotationLocked = false;

        if (ReplayManager.Instance)
        {
            // The share section is shown here only when a replay manager exists, while the
            // screenshot below is taken either way.
            UI.Instance.ShowShareSection();
        }

        ReplayManager.MakeScreenshot(string.Empty);
    }

}
