namespace BrariZa.Common
{
    /// <summary>
    /// BmsData.RunStatus of a pack.
    /// </summary>
    public enum EnumRunMode
    {
        RM_CLOSE = 0
    }
}
