/*
 * Holds OID string constants built by appending a dotted suffix to one private enterprise number
 * arc.
 */
using System.Security.Cryptography.X509Certificates;

namespace GalrozaOne.Core.Common.Security.Certificates.Store
{
    public static class CoreCertificateOid
    {
        // ReSharper disable InconsistentNaming

        public const string Pen = "1.3.6.1.4.1.46534";
        public const string Standalone = Pen + ".1";
        public const string AccountRestriction = Pen + ".2";
        /// <summary>
        /// For example, Domain resolves to "1.3.6.1.4.1.46534.3".
        /// </summary>
        public const string Domain = Pen + ".3";

        // ReSharper restore InconsistentNaming
    }
}
