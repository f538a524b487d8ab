namespace Synotec.Common
{
    /// <summary>
    /// The task lifecycle. Draft is zero and therefore the default value.
    /// </summary>
    public enum TaskStatus
    {
        Draft,
        Sent,
        Accepted,
        Rejected,
        InProgress,
        Completed,
        /// <summary>
        /// Claimed by another user.
        /// </summary>
        NotAvailable
    }
}
