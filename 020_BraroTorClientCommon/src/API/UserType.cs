namespace BraroTor.Client.Common.API
{
    /// <summary>
    /// Account types by the number the provider's API sends: 0-2 are free accounts, 3 plus,
    /// 4 premium; newviewer and viewer are further free kinds.
    /// </summary>
    public enum UserType
    {
        Free,
        test,
        free,
        plus,
        premium,
        newviewer,
        viewer
    }
}
