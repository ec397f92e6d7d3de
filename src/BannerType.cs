/// <summary>
/// MODEL_PREV banners show a model preview with a drop shadow.
/// </summary>
public enum BannerType
{
    MODEL_PREV
}
