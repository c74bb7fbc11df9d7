using System.Diagnostics.CodeAnalysis;
using GalrozaOne.Utility;

namespace GalrozaOne.Unix.Scheduler.Crontab;


/// <summary>
/// Crontab Formatting
/// </summary>
public class CrontabFormatting
{
    /// <summary>
    /// Minute length
    /// </summary>
    public int MnLength;

    /// <summary>
    /// Hour length
    /// </summary>
    public int HrLength;

    /// <summary>
    /// Day length
    /// </summary>
    public int DLength;

    /// <summary>
    /// Month length
    /// </summary>
    public int MoLength;

    /// <summary>
    /// Day of week length
    /// </summary>
    public int DowLength;

    /// <summary>
    /// User length
    /// </summary>
    public int UserLength;
}
