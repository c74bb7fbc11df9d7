using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GalrozaOne.Http.Security;

/// <summary>
/// DIGEST authentication
/// </summary>
public static class DigestAuthentication
{
	/// <summary>
	/// Gets the hexadecimal hash.
	/// </summary>
	/// <param name="value">The value.</param>
	/// <param name="encoding">The encoding.</param>
	/// <returns></returns>
	public static string GetHexMD5Hash(string value, Encoding encoding)
	{
		using var md5 = MD5.Create();
		return ToHexString(md5.ComputeHash(encoding.GetBytes(value)));
	}

	/// <summary>
	/// Converts bytes to a string.
	/// </summary>
	/// <param name="bytes">The bytes.</param>
	/// <returns></returns>
	public static string ToHexString(this byte[] bytes)
	{
		var value = new StringBuilder();
		foreach (var b in bytes)
			value.AppendFormat("{0:x02}", b);
		return value.ToString();
	}

	/// <summary>
	/// Gets the hash of the password.
	/// </summary>
	/// <param name="password">The password.</param>
	/// <param name="passwordEncoding">The password encoding.</param>
	/// <param name="preSalt">salt, before the password.</param>
	/// <param name="postSalt">salt, after the password.</param>
	/// <returns></returns>
	public static byte[] GetPasswordMD5Hash(string password, Encoding passwordEncoding,
		byte[]? preSalt, byte[]? postSalt
	)
	{
		using var md5 = MD5.Create();
		// Disposing the stream finalizes the hash, so md5.Hash is only read after this block
		// closes.
		using (var cs = new CryptoStream(Stream.Null, md5, CryptoStreamMode.Write))
		{
			// Order is pre-salt, password bytes, post-salt; a null salt contributes nothing.
			if (preSalt != null)
				cs.Write(preSalt, 0, preSalt.Length);
			var passwordBytes = passwordEncoding.GetBytes(password);
			cs.Write(passwordBytes, 0, passwordBytes.Length);
			if (postSalt != null)
				cs.Write(postSalt, 0, postSalt.Length);
		}
		return md5.Hash!;
	}

	public static Dictionary<string, string> GetAuthorizationValues(string authorizationString)
	{
		var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		foreach (var authorization in StringExtensions.SplitQuoted(authorizationString, [',']))
		{
			// Splits on the first '=' only, so values may contain '='; a part with no '=' makes
			// s[1] throw.
			var s = authorization.Split(['='], 2);
			var key = s[0].Trim([' ', '"']);
			var value = s[1].Trim([' ', '"']);
			// Keys compare case-insensitively and a repeated key keeps its last value.
			values[key] = value;
		}
		return values;
	}
}
