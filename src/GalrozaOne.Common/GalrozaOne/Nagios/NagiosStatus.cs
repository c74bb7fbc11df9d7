/*
 * Holds one passive check result and submits it through the external send_nsca program. Literal
 * formats host, service, numeric code and output as one tab-separated line. Send starts the
 * program with host, port and config arguments, writes that line to its standard input, closes the
 * input, waits, and reports success as a zero exit code. A missing executable makes Send return
 * false without starting anything.
 */
using System.Diagnostics;

namespace GalrozaOne.Nagios;

public class NagiosStatus
{
    public string Host { get; set; } = default!;

    public string Service { get; set; } = default!;

    public NagiosStatusCode Code { get; set; } = default!;

    public string Output { get; set; } = default!;

    public string Literal
        => GetLiteral(Host, Service, Code, Output);

    public static string GetLiteral(string host, string service, NagiosStatusCode code, string output)
        => $"{host}\t{service}\t{(int)code}\t{output}";

    public bool Send(string nagiosTarget = "status.monitoring.example", int port = 4604, string configPath = "/etc/arxone/send_nsca.cfg", string nscaPath = "/usr/sbin/send_nsca")
    {
        if (!File.Exists(nscaPath))
            return false;

        var process = Process.Start(new ProcessStartInfo(nscaPath){
            ArgumentList = { "-H", nagiosTarget, "-p", port.ToString(), "-c", configPath },
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true
        })!;
        process.StandardInput.WriteLine(Literal);
        process.StandardInput.Close();
        process.WaitForExit();
        return process.ExitCode == 0;
    }
}
