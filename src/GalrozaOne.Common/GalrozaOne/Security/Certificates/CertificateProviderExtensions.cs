using System.IO;
using System.Security;
using GalrozaOne.Utility;

namespace GalrozaOne.Security.Certificates
{
	/// <summary>
	/// Extensions to <see cref="ICertificateProvider"/>
	/// </summary>
	public static class CertificateProviderExtensions
	{
		/// <summary>
		/// Creates the certificate as PFX from certificate and password.
		/// </summary>
		/// <param name="certificateProvider">This instance.</param>
		/// <param name="password">The password.</param>
		/// <param name="certificate">The certificate.</param>
		public static string FromPfxToBase64Line(this ICertificateProvider certificateProvider, FullX509Certificate certificate, SecureString password = null)
		{
			// ToArray copies every byte written, whatever the stream position, so the stream needs
			// no rewind after WritePfx.
			using (var stream = new MemoryStream())
			{
				certificateProvider.WritePfx(certificate, password, stream);
				return BytesUtility.ToBase64String(stream.ToArray());
			}
		}

		/// <summary>
		/// Creates certificate from password and PFX.
		/// </summary>
		/// <param name="certificateProvider">The certificate provider.</param>
		/// <param name="password">The password.</param>
		/// <param name="base64Pfx">The base64 PFX.</param>
		public static FullX509Certificate FromBase64LineToPfx(this ICertificateProvider certificateProvider, string base64Pfx, SecureString password = null)
		{
			var bytes = base64Pfx.Base64ToBytes();
			// The stream wraps the decoded bytes and starts at position 0, so ReadPfx sees the
			// whole PFX; a null password is passed on unchanged.
			using (var stream = new MemoryStream(bytes))
			{
				return certificateProvider.ReadPfx(password, stream);
			}
		}
	}
}
