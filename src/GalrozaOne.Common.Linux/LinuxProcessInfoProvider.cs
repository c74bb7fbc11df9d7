/*
 * Renames the current process through libc, trying prctl with PR_SET_NAME first and falling back
 * to setproctitle only when prctl's entry point is missing. It reports true on success and false
 * when neither function exists.
 */
using GalrozaOne.Information;
using JetBrains.Annotations;
using System;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// Sets current process name on Linux
/// </summary>
/// <seealso cref="IProcessInformationProvider" />
[UsedImplicitly]
sealed class LinuxProcessInfoProvider : IProcessInformationProvider
{
    [DllImport("libc", EntryPoint = "prctl")]
    private static extern int prctl(int option, [MarshalAs(UnmanagedType.LPArray, ArraySubType =UnmanagedType.U1)] byte[]? arg2, IntPtr arg3, IntPtr arg4, IntPtr arg5);

    [DllImport("libc", EntryPoint = "setproctitle")]
    private static extern void setproctitle([MarshalAs(UnmanagedType.LPArray, ArraySubType =UnmanagedType.U1)] byte[] argv1, [MarshalAs(UnmanagedType.LPArray, ArraySubType =UnmanagedType.U1)] byte[]? argv2);

    /// <inheritdoc />
    bool IProcessInformationProvider.SetCurrentProcessName(string name)
    {
        // hack : PR_SET_NAME is 15
        const int PR_SET_NAME = 15;

        try
        {
            // The appended "\0" is needed because the byte array is passed without a terminator,
            // and the kernel reads the name as a C string; a result of 0 means success.
            return prctl(PR_SET_NAME, Encoding.UTF8.GetBytes(name + "\0"), IntPtr.Zero, IntPtr.Zero, IntPtr.Zero) == 0;
        }
        catch (EntryPointNotFoundException)
        {
            try
            {
                // this is the unsure way of working: might not work on all unix
                var format = Encoding.UTF8.GetBytes("%s" + "\0");
                var processName = Encoding.UTF8.GetBytes(name + "\0");
// Passing the name through "%s" keeps any '%' in it from being read as a format directive.
setproctitle(format, processName);

// setproctitle returns nothing, so true only means the call was made.
return true;
            }
#pragma warning disable CA1031
            catch (EntryPointNotFoundException)
            {
            }
#pragma warning restore CA1031
        }

        // Reached only when neither entry point exists.
        return false;
    }
}
