namespace Foundation.Tracking
{
    /// <summary>
    ///     Specifies event dispatch priority.
    /// </summary>
    public enum DispatchPriority
    {
        /// <summary>
        ///     Normal dispatch priority.
        /// </summary>
        Normal = 0,

        /// <summary>
        ///     Flush events before dispatching the job.
        /// </summary>
        FlushBeforeSend,

        /// <summary>
        ///     Send events immediately.
        /// </summary>
        SendImmediately
    }
}
