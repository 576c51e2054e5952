namespace BrariZa.JsonModel
{
    /// <summary>
    /// Values of SystemConfig.AppMode, an int: 0 single pack, 1 parallel packs.
    /// </summary>
    public static class AppModeEnum
    {
        public const int Single = 0;
    }
}
