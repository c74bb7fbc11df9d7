using System.Diagnostics;

sealed class LiveUnixProcess : GalrozaOne.Unix.Diagnostic.UnixSystemProcess
{
    public LiveUnixProcess(int id) : base(id)
    {
    }

    #region Properties

    /// <summary>
    /// Gets a value indicating whether the associated <see cref="GalrozaOne.Diagnostic.IBaseProcess"/>
    /// has exited.
    /// </summary>
    public override bool HasExited => !ProcessExists(ID);

    #endregion

    #region ProcessExists

    /// <summary>
    /// Gets a value indicating whether a <see cref="Process"/>
    /// with the given ID exists.
    /// </summary>
    public static bool ProcessExists(int id)
    {
        try
        {
            return Process.GetProcessById(id) != null;
        }
        catch
        {
        }

        return false;
    }

    #endregion
}
