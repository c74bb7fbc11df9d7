using GalrozaOne.Diagnostic;
using GalrozaOne.Utility;
using GalrozaOne.Threading;
using System.IO;
using System.Text;

sealed class LinuxSystemProcess : SystemProcess
{
    public LinuxSystemProcess(int id) : base(id)
    {
    }

    /// <summary>
    /// Exit is inferred only from the /proc entry vanishing, so a reused ID reads as still running.
    /// </summary>
    public override bool HasExited
    {
        get { return !ProcessExists(ID); }
    }

    /// <summary>
    /// Checks whether the process with specified ID exists
    /// </summary>
    /// <param name="processID">The process ID.</param>
    /// <returns></returns>
    public static bool ProcessExists(int processID)
    {
        // first try: the folder exists
        for (var i = 0; i < 5; i++)
        {
            // Up to five attempts with 100 ms pauses, about half a second in all, before giving
            // up.
            try
            {
                return ExistsByFolder(processID);
            }
#pragma warning disable CA1031
            catch
            {
                // ignore this, just resume
            }
#pragma warning restore CA1031
            // Reached only after an exception; a normal false result returns at once without
            // retrying.
            Fiber.Sleep(100);
        }
        // Access denied?
        return false;
    }

    private static bool ExistsByFolder(int processID)
    {
        var processDirectory = "/proc/" + processID.ToString();
        // Every live process has a numeric directory under /proc, e.g. /proc/1234.
        return Directory.Exists(processDirectory);
    }

    /// <summary>
    /// Gets a running process by its identifier
    /// </summary>
    /// <param name="processID">The process ID.</param>
    /// <returns></returns>
    public static RuntimeProcess? GetRuntimeProcess(int processID)
    {
        return FromProcessDirectory(Path.Combine("/proc", processID.ToString()));
    }

    /// <summary>
    /// Gets a running process from its command line file
    /// </summary>
    /// <param name="processDirectory">The directory.</param>
    /// <returns></returns>
    private static RuntimeProcess? FromProcessDirectory(string processDirectory)
    {
        var commandFile = Path.Combine(processDirectory, "cmdline");
        if (!File.Exists(commandFile))
            return null;

        // The directory name is the ID text, e.g. "1234", which is passed as the process name.
        var processName = Path.GetFileName(processDirectory);
        // cmdline separates arguments with NUL bytes, which stay in the text read here.
        return RuntimeProcess.TryCreate(File.ReadAllText(commandFile, Encoding.ASCII), processName);
    }

    /// <summary>
    /// Kills this process.
    /// </summary>
    public override void Kill(bool force)
    {
        var killArguments = force ? "-9 " + ID : ID.ToString();
        // Without force, kill sends its default signal (TERM), with force KILL; this method does not
        // wait for the process to end.
        ProcessUtility.Run("kill", killArguments);
    }
}
