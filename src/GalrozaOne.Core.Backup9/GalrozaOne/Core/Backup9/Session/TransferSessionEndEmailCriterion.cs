namespace GalrozaOne.Core.Backup9.Session
{
    /// <summary>
    /// Allows to send email or not, depending on result
    /// </summary>
    public enum TransferSessionEndEmailCriterion
    {
        /// <summary>
        /// Never!
        /// </summary>
        Never,
        /// <summary>
        /// Only on error (including interruption)
        /// </summary>
        OnError,
        /// <summary>
        /// Always
        /// </summary>
        Always,
    }
}
