namespace GalrozaOne.Core.Security.Certificates.Store
{
    /// <summary>
    /// All Core OIDs.
    /// </summary>
    public static class CoreCertificateOid
    {
        /// <summary>
        /// IANA PEN (Private Enterprise Number)
        /// </summary>
        public const string Pen = "1.3.6.1.4.1.46534";
        /// <summary>
        /// Standalone certificate OID.
        /// </summary>
        public const string Standalone = Pen + ".1";
        /// <summary>
        /// The account restriction OID.
        /// </summary>
        public const string AccountRestriction = Pen + ".2";
        /// <summary>
        /// The domain OID.
        /// </summary>
        public const string Domain = Pen + ".3";
    }
}
