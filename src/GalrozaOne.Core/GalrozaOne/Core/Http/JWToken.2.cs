#region
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Security.Cryptography.Signature;
using GalrozaOne.Serialization;
using JWT.Algorithms;
using JWT.Builder;
using JWT.Exceptions;
#endregion

namespace GalrozaOne.Core.Http;

/// <summary>
/// JSON Web Token client
/// </summary>
public class JWToken
{
    /// <summary>
    /// Gets or sets the account.
    /// </summary>
    /// <value>
    /// The account.
    /// </value>
    public AccountName Account { get; set; }

    /// <summary>
    /// Gets or sets the expiration date time.
    /// </summary>
    /// <value>
    /// The expiration date time.
    /// </value>
    public DateTime ExpirationDateTime { get; set; }

    /// <summary>
    /// Gets or sets the token description.
    /// </summary>
    /// <value>
    /// The token description.
    /// </value>
    public string TokenDescription { get; set; }

    /// <summary>
    /// Gets or sets the authorization id.
    /// </summary>
    /// <value>
    /// The authorization id.
    /// </value>
    public string AuthorizationId { get; set; }

    /// <summary>
    ///  Base rights
    /// </summary>
    private Dictionary<string, ApiRight> _rights;

    /// <summary>
    /// Gets or sets the rights; flags are handled as strings in properties
    /// </summary>
    /// <value>
    /// The rights string.
    /// </value>
    public string[] RightsString
    {
        get => _rights.Select(kv => $"{kv.Key}:{(int)kv.Value}").ToArray();
        set => _rights = value.ToDictionary(s => s[..s.IndexOf(":", StringComparison.Ordinal)],
            s => (ApiRight)int.Parse(s[(s.IndexOf(":", StringComparison.Ordinal) + 1)..]));
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="JWToken"/> class.
    /// </summary>
    /// <param name="account">The account.</param>
    /// <param name="expirationDateTime">The expiration date time.</param>
    /// <param name="tokenDescription">The token description.</param>
    /// <param name="rightsString">The rights string.</param>
    private JWToken(AccountName account, DateTime expirationDateTime, string tokenDescription, Dictionary<string, ApiRight> rightsString)
    {
        Account = account;
        ExpirationDateTime = expirationDateTime;
        TokenDescription = tokenDescription;
        _rights = rightsString;
        RightsString = _rights.Select(kv => $"{kv.Key}:{(int)kv.Value}").ToArray();
        AuthorizationId = Guid.NewGuid().ToString("N");
    }

    /// <summary>
    /// Gets the value of a param
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns></returns>
    private static string GetParamValue(object value)
        => value switch
        {
            JsonElement jsonElement => jsonElement.GetString(),
            string stringElement => stringElement,
            _ => value?.ToString()
        };

    /// <summary>
    /// Gets the parameter value as double.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns></returns>
    private static double GetParamValueAsDouble(object value)
    {
        if (value is JsonElement jsonElement)
            return jsonElement.GetDouble();
        if (value is double doubleValue)
            return doubleValue;
        double.TryParse(GetParamValue(value), out doubleValue);
        return doubleValue;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="JWToken"/> class.
    /// </summary>
    /// <param name="pToken">The token.</param>
    protected JWToken(string pToken)
    {
        var dictionary = JwtBuilder.Create().DoNotVerifySignature().Decode<IDictionary<string, object>>(pToken);
        if (dictionary.TryGetValue("iss", out var oValue))
            Account = AccountName.FromQualified(GetParamValue(oValue));
        if (dictionary.TryGetValue("exp", out oValue))
            ExpirationDateTime = DateTime.UnixEpoch.AddSeconds(GetParamValueAsDouble(oValue));
        if (dictionary.TryGetValue("sub", out oValue))
            TokenDescription = GetParamValue(oValue);
        if (dictionary.TryGetValue("entitlements", out oValue))
            RightsString = JsonHelper.FromJsonString<string[]>(GetParamValue(oValue));
        if (dictionary.TryGetValue("jti", out oValue))
            AuthorizationId = GetParamValue(oValue);
    }

    #region Convert

    /// <summary>
    /// Creates a signed JWT for auth->API communication
    /// </summary>
    /// <param name="signatureAlgorithm">The signature algorithm.</param>
    /// <returns>
    /// The token
    /// </returns>
    public string ToJwt(SignatureAlgorithm signatureAlgorithm)
    {
        var algorithm = GetJwtAlgorithm(signatureAlgorithm);
        return ToJwt(algorithm);
    }

    /// <summary>
    /// Creates a signed JWT for auth->API communication
    /// </summary>
    /// <param name="algorithm">The algorithm.</param>
    /// <returns></returns>
    private string ToJwt(IJwtAlgorithm algorithm)
    {
        var signedToken = JwtBuilder.Create().WithAlgorithm(algorithm).Issuer(Account.Name).Subject(TokenDescription)
            .ExpirationTime(ExpirationDateTime).Id(AuthorizationId).AddClaim("entitlements", JsonHelper.ToJsonString(RightsString))
            .MustVerifySignature().Encode();
        return signedToken;
    }

    /// <summary>
    /// Gets the rights.
    /// </summary>
    /// <returns></returns>
    public Dictionary<string, ApiRight> GetRights()
    {
        return _rights;
    }

    /// <summary>
    /// Tries the get value.
    /// </summary>
    /// <param name="pInterface">The p interface.</param>
    /// <returns></returns>
    public ApiRight TryGetValue(string pInterface)
    {
        return _rights?.GetValueOrDefault(pInterface, ApiRight.None) ?? ApiRight.None;
    }
    #endregion

    #region Create

    /// <summary>
    /// Checks the signature.
    /// </summary>
    /// <param name="pToken">The p token.</param>
    /// <param name="signatureAlgorithm">The signature algorithm.</param>
    /// <returns>false if the token is not valid</returns>
    public static bool CheckSignature(string pToken, SignatureAlgorithm signatureAlgorithm)
    {
        var algorithm = GetJwtAlgorithm(signatureAlgorithm);
        return CheckSignature(pToken, algorithm);
    }

    /// <summary>
    /// Checks the signature.
    /// </summary>
    /// <param name="token">The token.</param>
    /// <param name="algorithm">The algorithm.</param>
    /// <returns></returns>
    private static bool CheckSignature(string token, IJwtAlgorithm algorithm)
    {
        try
        {
            var resultDictionary = JwtBuilder.Create().WithAlgorithm(algorithm)
                .MustVerifySignature().Decode<IDictionary<string, object>>(token);
            return resultDictionary != null;
        }
        catch (SignatureVerificationException)
        {
            return false;
        }
    }

    /// <summary>
    /// Gets the JWT algorithm.
    /// </summary>
    /// <param name="signatureAlgorithm">The signature algorithm.</param>
    /// <returns></returns>
    private static IJwtAlgorithm GetJwtAlgorithm(SignatureAlgorithm signatureAlgorithm)
    {
        return new RsJwtAlgorithm(signatureAlgorithm);
    }

    /// <summary>
    /// Creates the specified token
    /// </summary>
    /// <param name="pAccount">The account.</param>
    /// <param name="pExpirationDateTime">The expiration date time.</param>
    /// <param name="pTokenDescription">The token description.</param>
    /// <param name="pRights">The rights.</param>
    /// <returns></returns>
    public static JWToken Create(AccountName pAccount, DateTime pExpirationDateTime, string pTokenDescription, Dictionary<string, ApiRight> pRights)
    {
        return new JWToken(pAccount, pExpirationDateTime, pTokenDescription, pRights);
    }

    /// <summary>
    /// Creates the specified token
    /// </summary>
    /// <param name="pToken">The p token.</param>
    /// <returns></returns>
    public static JWToken Create(string pToken)
    {
        return new JWToken(pToken);
    }
    #endregion
}
