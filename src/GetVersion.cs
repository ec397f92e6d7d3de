/*
 * Writes "v. " plus the application version into this object's Text at startup.
 */
using UnityEngine;
using UnityEngine.UI;

public class GetVersion : MonoBehaviour
{

    private void Awake()
    {
        GetComponent<Text>().text = "v. " + Application.version;
    }

}
