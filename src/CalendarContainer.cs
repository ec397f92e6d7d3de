/*
 * Scene component that sets the static Instance to itself on Awake and gives other code the 3D
 * calendar asset and a default theme.
 */
using UnityEngine;

public class CalendarContainer : MonoBehaviour
{
    private static CalendarContainer _instance;

    public static CalendarContainer Instance { get => _instance; set => _instance = value; }

    [SerializeField] private CalendarScriptable _calendar2D;
    [SerializeField] private CalendarScriptable _calendar3D;

    public CalendarScriptable Calendar => _calendar3D;


    [SerializeField] private CalendarTheme _defaultTheme;
    public CalendarTheme DefaultTheme { get => _defaultTheme; set => _defaultTheme = value; }

    void Awake()
    {
        // Each Awake overwrites Instance, so if several of these components exist, the last one to
        // wake is the one used.
        Instance = this;
    }

}
