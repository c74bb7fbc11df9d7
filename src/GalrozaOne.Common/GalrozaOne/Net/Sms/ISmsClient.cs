using System.Security;
using GalrozaOne.Security.Credentials.Universal;

namespace GalrozaOne.Net.Sms;

/// <summary>
///     Sends SMS
/// </summary>
public interface ISmsClient
{
    /// <summary>
    ///     Send the specified SMS.
    /// </summary>
    /// <param name="sms">he SMS</param>
    void Send(Sms sms);
}
