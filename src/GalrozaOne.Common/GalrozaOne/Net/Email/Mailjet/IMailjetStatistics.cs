namespace GalrozaOne.Net.Email.Mailjet;

/// <summary>
///     Statistics returned by Mailjet
/// </summary>
/// <typeparam name="TStatistic">The type of the statistic.</typeparam>
public interface IMailjetStatistics<out TStatistic>
{
    /// <summary>
    ///     Gets the data.
    /// </summary>
    TStatistic[] Data { get; }
}
