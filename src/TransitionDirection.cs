/// <summary>
/// Direction of a ScreenCarousel page transition.
/// </summary>
public enum TransitionDirection
{
    Left
}
