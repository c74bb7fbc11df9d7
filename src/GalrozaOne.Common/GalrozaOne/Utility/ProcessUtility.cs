using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using GalrozaOne.Diagnostic;
using GalrozaOne.Diagnostic.Arguments;
using GalrozaOne.Diagnostic.Invocation;
using GalrozaOne.Exceptions;
using GalrozaOne.Http;
using HttpClient = GalrozaOne.Http.HttpClient;
using GalrozaOne.Information.Platform;
using GalrozaOne.IO;
using GalrozaOne.IO.Process;
using GalrozaOne.Log;
using GalrozaOne.Net.Name;
using GalrozaOne.Net.Proxy;
using GalrozaOne.Text;
using GalrozaOne.Threading;
using JetBrains.Annotations;

namespace GalrozaOne.Utility;

/// <summary>
///   Process utility class
/// </summary>
public static class ProcessUtility
{
    /// <summary>
    ///   Waits the kill child.
    /// </summary>
    /// <param name="process">The process.</param>
    public static void WaitKillChild(this Process process)
    {
        Log9.WriteDebug($"Trying to kill child {process.Id}");
        for (var retry = 0; retry < 3; retry++)
            try
            {
                process.Kill();
                process.WaitForExit(1000);
                return;
            }
            // access is denied, protected process (UAC?)
            catch (Win32Exception)
            {
                Fiber.Sleep(500);
            }

        throw new InvalidOperationException();
    }

    /// <summary>
    ///   Waits the kill child, ignore InvalidOperation exception (.HasExited true)
    /// </summary>
    /// <param name="process">The process.</param>
    /// <returns><c>true</c> if child was killed</returns>
    public static bool SafeWaitKillChild(this Process process)
    {
        try
        {
            WaitKillChild(process);
            return true;
        }
        catch (InvalidOperationException)
        {
            return false;
        }
    }

    /// <summary>
    ///   Determines whether the specified process has exited.
    ///   Returns <c>true</c> also if it is <c>null</c>.
    /// </summary>
    /// <param name="process">The process.</param>
    /// <returns></returns>
    public static bool HasExited(this Process? process)
    {
        try
        {
            return process?.HasExited ?? true;
        }
        catch
        {
            return true;
        }
    }


    /// <summary>
    ///   Runs the specified command.
    /// </summary>
    /// <param name="command">The command</param>
    /// <exception cref="Win32Exception"></exception>
    /// <exception cref="InvalidOperationException"></exception>
    /// <exception cref="SecurityException"></exception>
    /// <returns>Exit code and output, or pid when not waiting for exit; -1 if process fails</returns>
    public static (int exitCode, string? output) Run(string command, CommandLineArguments? arguments = null,
        string? input = null,
        ProcessRunOptions options = ProcessRunOptions.WaitForExit, ProcessUtilityStdOutCallback? stdOutCallback = null,
        string? codePage = null, TimeSpan? timeout = null
    )
    {
        var readStdOut = !options.HasAny(ProcessRunOptions.DoNotRedirectStd);
        if (options.HasAny(ProcessRunOptions.WithRoot) && Environment.UserName != "root")
        {
            arguments = CommandLineArguments.FromArguments(new[] { command }.Concat(arguments?.Arguments ?? []).ToArray());
            command = "sudo";
        }
        var startInfo = new ProcessStartInfo(command, arguments?.Line ?? "")
        {
            UseShellExecute = options.HasAny(ProcessRunOptions.UseShellExecute),
            CreateNoWindow = true,
            RedirectStandardInput = readStdOut,
            RedirectStandardOutput = readStdOut,
            RedirectStandardError = readStdOut
        };
        if (readStdOut)
        {
            if (codePage != null)
                startInfo.StandardOutputEncoding = EncodingUtility.GetSafeEncoding(codePage);
            if (startInfo.StandardOutputEncoding == null)
                startInfo.StandardOutputEncoding = Encoding.UTF8;
        }

        if (options.HasAny(ProcessRunOptions.SetDirectory))
        {
            var directory = Path.GetDirectoryName(command);
            if (!directory.IsNullOrEmpty())
                startInfo.WorkingDirectory = directory;
        }

        var process = new Process { StartInfo = startInfo };
        int pid;
        try
        {
            process
                .Start();
            pid = process.Id;
        }
        catch
        {
            return (-1, null);
        }

        if (input != null)
            process.StandardInput.WriteLine(input);
        if (readStdOut)
            process.StandardInput.Close();

        if (!options.HasAny(ProcessRunOptions.WaitForExit))
        {
            if (readStdOut)
            {
                _ = ReadStreamLines(process.StandardOutput, null, stdOutCallback);
                _ = ReadStreamLines(process.StandardError, null, null);
            }

            return (pid, null);
        }

        var stdOutWriter = new StringBuilder();
        var readStdOutTask = ReadStreamLines(process.StandardOutput, stdOutWriter, stdOutCallback);
        var stdErrWriter = options.HasAny(ProcessRunOptions.ThrowOnStandardError) ? new StringBuilder() : null;
        var readStdErrTask = ReadStreamLines(process.StandardError, stdErrWriter, null);
        process.WaitForExit();

        var stopwatch = Stopwatch.StartNew();
        Task.WaitAll(new[] { readStdOutTask, readStdErrTask }, timeout ?? UnitsUtility.ms(100));
        if (!options.HasAny(ProcessRunOptions.DoNotUsePlatform))
            stopwatch.WriteDebugPerformance($"Waited for full output from {command} {arguments?.Line}");

        if (stdErrWriter is { Length: > 0 })
            throw new InvalidOperationException($"{command} {arguments?.Line}: {stdErrWriter}");

        return (process.ExitCode, stdOutWriter.ToString());
    }

        /// <summary>
        ///   Reads a output stream lines
        /// </summary>
        /// <param name="streamReader">The stream reader.</param>
        /// <param name="content">The output string builder.</param>
        /// <param name="stdOutCallback">The standard output callback.</param>
        /// <returns></returns>
        private static async Task ReadStreamLines(TextReader streamReader, StringBuilder? content,
            ProcessUtilityStdOutCallback? stdOutCallback)
        {
            while (await streamReader.ReadLineAsync() is { } line)
            {
                content?.AppendLine(line);
                stdOutCallback?.Invoke(line);
            }
        }

    /// <summary>
    ///   Starts ClickOnce from URL.
    /// </summary>
    /// <param name="uri">The URI.</param>
    /// <param name="proxyConfiguration">proxy configuration (or <c>null</c>)</param>
    /// <returns><c>true</c> if started</returns>
    public static bool StartClickOnce(Uri uri, ProxyConfiguration? proxyConfiguration, Action<string>? customStart = null)
    {
        var httpClientParameters = new HttpClientParameters { NameResolution = DnsEx.GetHostAddresses };
        if (proxyConfiguration != null)
        {
            httpClientParameters = httpClientParameters with { HttpProxy = proxyConfiguration.HttpProxy, ConnectProxy = proxyConfiguration.ConnectProxy };
        }

        try
        {
            using var httpClient = new HttpClient(httpClientParameters);
            using var httpRequest = new HttpRequest(uri);
            using var httpResponse = httpClient.SendRequest(httpRequest);
            if (httpResponse.StatusCode.IsError())
                return false;
            string hash;
            using (var sha1 = SHA1.Create())
            {
                hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(uri.ToString())).ToHexString();
            }

            var filePath = PathEx.Combine(Path.GetTempPath(), hash + ".application");
            using (var stream = File.Create(filePath))
                httpResponse.ContentStream.CopyTo(stream);

            if (customStart == null)
            {
                var processStartInfo = new ProcessStartInfo
                {
                    FileName = filePath, UseShellExecute = true, Verb = "open"
                };
                Process.Start(processStartInfo);
            }
            else
            {
                customStart(filePath);
            }

            return true;
        }
        catch (IOException)
        {
        }

        return false;
    }

    /// <summary>
    ///   Starts an executable with .NET
    /// </summary>
    /// <param name="assembly">The assembly.</param>
    /// <param name="parameters">The parameters.</param>
    /// <returns>Started process</returns>
    public static Process? StartDotNet([NotNull] Assembly assembly, params string[]? parameters) =>
        StartDotNet(assembly, CommandLineArguments.FromArguments(parameters));

    /// <summary>
    ///   Starts an executable with .NET
    /// </summary>
    /// <param name="assembly">The assembly.</param>
    /// <param name="commandLineArguments">The parameters.</param>
    /// <returns>Started process</returns>
    public static Process? StartDotNet([NotNull] Assembly assembly, CommandLineArguments? commandLineArguments)
    {
        var invocation = DotNetProcessInvocation.Create(assembly, commandLineArguments);
        var process = Process
            .Start(new ProcessStartInfo
            {
                FileName = invocation.ProcessPath,
                WorkingDirectory = Path.GetDirectoryName(assembly.Location)!,
                Arguments = invocation.ProcessArgumentsLine,
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            });
        return process;
    }

    /// <summary>
    ///   Gets the processes by path.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns></returns>
    public static Process[] GetByPath(string path)
    {
        var processes = new List<Process>();
        var processesByThatName = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Path.GetFileName(path)));
        foreach (var process in processesByThatName)
        {
            try
            {
                if (process.MainModule.FileName == path)
                    processes.Add(process);
            }
            catch
            {
            }
        }

        return processes.ToArray();
    }


    /// <summary>
    ///   The folder where crash dumps wait for <see cref="PullDumps" />; in the temporary folder, like the last resort
    ///   <see cref="LocalLog" />, and shared by the programs of the product.
    /// </summary>
    private static string DumpsPath => PathEx.Combine(PathEx.GetTempPath(), "galroza-dumps");

    /// <summary>
    ///   Writes a crash dump of an exception that ended a program (or its main loop), to be sent later by
    ///   <see cref="PullDumps" />. It never throws: it runs where the program is already failing.
    /// </summary>
    /// <param name="exception">The exception.</param>
    /// <param name="name">The name of the crashed part ("agent", "service" …).</param>
    public static void Dump(Exception exception, string name)
    {
        try
        {
            Log9.WriteError($"Unexpected error in {name}: {exception}");
        }
        catch
        {
        }
        try
        {
            Directory.CreateDirectory(DumpsPath);
            var path = PathEx.Combine(DumpsPath, $"{name}.{Time.Now.DateTimeUtc:yyyyMMddHHmmssfff}.{Environment.ProcessId}.dump");
            File.WriteAllText(path, exception.ToObfuscatedString(), Encodings.UTF8NoBom);
        }
        catch
        {
            new LocalLog(name + "-crash").Write(exception.ToString());
        }
    }

    /// <summary>
    ///   Hands each pending crash dump, oldest first, to <paramref name="send" /> (the crashed part's name and the dump),
    ///   and removes it once sent; a dump whose sending fails stays for a later pull.
    /// </summary>
    /// <param name="send">Sends one dump: the crashed part's name, and the dump.</param>
    public static void PullDumps(Action<string, string> send)
    {
        if (!Directory.Exists(DumpsPath))
            return;
        foreach (var path in Directory.GetFiles(DumpsPath, "*.dump").OrderBy(p => p, StringComparer.Ordinal))
        {
            try
            {
                var fileName = Path.GetFileName(path);
                var name = fileName.Substring(0, fileName.IndexOf('.'));
                send(name, File.ReadAllText(path, Encodings.UTF8NoBom));
                File.Delete(path);
            }
            catch (Exception e)
            {
                Log9.WriteWarning($"Could not send crash dump {path}: {e.Message}");
            }
        }
    }

    /// <summary>
    ///   Kills the other processes
    /// </summary>
    /// <param name="process">The process.</param>
    public static void KillOthers(this Process process)
    {
        GetOthers(process).Read().ForEach(p => p.SafeWaitKill(ProcessTermination.DefaultForce));
    }

    /// <summary>
    ///   Gets the processes by name, but other than <paramref name="process" />
    /// </summary>
    /// <param name="process">The process.</param>
    /// <returns></returns>
    public static IEnumerable<SystemProcess> GetOthers(this Process process)
    {
        var processesByName = ProcessProvider.Instance.GetByName(process.ProcessName);
        var processProvider = PlatformProvider.GetImplementation<IProcessProvider>();
        return processesByName
            .Where(p => p.ID != process.Id)
            .Select(p => processProvider.Find(p.ID))
            .Where(p => p is { });
    }
}

/// <summary>
///   Executes standard output callback (<see cref="ProcessUtility.Run(string, CommandLineArguments, string, ProcessRunOptions, ProcessUtilityStdOutCallback, string, TimeSpan?)" />
/// </summary>
/// <param name="stdOut">The standard out.</param>
public delegate void ProcessUtilityStdOutCallback(string stdOut);
