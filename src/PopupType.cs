/// <summary>
/// Kind of message shown by CustomPanelsController; it picks the panel's header colour.
/// </summary>
public enum PopupType
{
    Default,
    Success,
    Failure,
    Maintenance
}
