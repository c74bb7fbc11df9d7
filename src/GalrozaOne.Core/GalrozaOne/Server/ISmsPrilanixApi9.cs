using GalrozaOne.Annotations;
using GalrozaOne.MrAdvice.Annotation;
using GalrozaOne.Net.Sms;

namespace GalrozaOne.Server
{
    /// <summary>
    /// SMS API.
    /// </summary>
    [WebNamespace("/s9/sms")]
    [DynamicHandle]
    public interface ISmsPrilanixApi9
    {
        /// <summary>
        /// Sends an SMS.
        /// </summary>
        /// <param name="sms">The Sms.</param>
        [WebInvoke(UriTemplate = "/s9/sms", Method = "POST")]
        void Send(Sms sms);

        /// <summary>
        /// Validates the phone number.
        /// </summary>
        /// <param name="phoneNumber">The number.</param>
        [WebInvoke(UriTemplate = "/s9/sms/{phoneNumber}", Method = "GET")]
        [ApiLevel(MinimumVersion = "10.11")]
        bool ValidatePhoneNumber(string phoneNumber);
    }
}
