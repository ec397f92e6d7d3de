/// <summary>
/// Tags for DDebug, so the logs of one area can be filtered through DDebug.EnabledTags.
/// </summary>
public static class Log
{
    public static class Tag
    {
        public const string IAP = "IAP";
    }
}
