namespace GalrozaOne.Core.Backup9.Session
{
    /// <summary>
    /// Transfer session end email definition
    /// </summary>
    public class TransferSessionEndEmail
    {
        private readonly TransferSessionEndEmailCriterion _criterion;
        private readonly string[] _targets;
        private readonly bool _attachDetailedReport;
        private readonly string _attachmentsPassword;

        /// <summary>
        /// Initializes a new instance of the <see cref="TransferSessionEndEmail"/> class.
        /// </summary>
        /// <param name="criterion">The criterion.</param>
        /// <param name="targets">The email targets.</param>
        /// <param name="attachDetailedReport">if set to <c>true</c> [attach detailed report].</param>
        /// <param name="attachmentsPassword">The attachments password.</param>
        public TransferSessionEndEmail(TransferSessionEndEmailCriterion criterion, string[] targets, bool attachDetailedReport, string? attachmentsPassword)
        {
            // The criterion is not checked here. An undefined value is rejected only when
            // ShouldSend evaluates it.
            _criterion = criterion;
            // The array reference is kept, not copied, so later changes the caller makes to it
            // show through Targets.
            _targets = targets;
            _attachDetailedReport = attachDetailedReport;
            // A null password is accepted and kept as null.
            _attachmentsPassword = attachmentsPassword;
        }

        /// <summary>
        /// Gets the criterion.
        /// </summary>
        /// <value>The criterion.</value>
        public TransferSessionEndEmailCriterion Criterion => _criterion;

        /// <summary>
        /// Gets the mail targets.
        /// </summary>
        /// <value>The mail targets.</value>
        public string[]? Targets => _targets;

        /// <summary>
        /// Gets a value indicating whether to attach detailed report.
        /// </summary>
        /// <value><c>true</c> if attach detailed report; otherwise, <c>false</c>.</value>
        public bool AttachDetailedReport => _attachDetailedReport;

        /// <summary>
        /// Gets the attachments password.
        /// </summary>
        /// <value>The attachments password.</value>
        public string? AttachmentsPassword => _attachmentsPassword;
    }
}
