namespace JaldaLin.Common.Data
{
    /// <summary>
    /// Base of the tasks that fetch a data file from the API
    /// </summary>
    public abstract class ApiFileRequest
    {
    }
}
