using GalrozaOne.Diagnostic.Arguments;
using GalrozaOne.IO.FS9;
using GalrozaOne.Log;
using GalrozaOne.Utility;

namespace GalrozaOne.MacOs.Plist;

/// <summary>
/// The launchd jobs of one folder (such as /Library/LaunchDaemons): lists, creates, saves and deletes their property
/// list files, and loads them into launchd or unloads them.
/// </summary>
public class PlistProvider
{
    /// <summary>
    /// The folder of the system-wide daemons, started as root.
    /// </summary>
    public const string LaunchDaemonsDirectory = "/Library/LaunchDaemons";

    private const string Extension = ".plist";

    private readonly string _directory;

    /// <summary>
    /// Initializes a new instance of the <see cref="PlistProvider"/> class.
    /// </summary>
    /// <param name="directory">The folder of the property list files.</param>
    public PlistProvider(string directory)
    {
        _directory = directory;
    }

    /// <summary>
    /// Creates the provider of the system-wide daemons.
    /// </summary>
    public static PlistProvider CreateLaunchDaemonsPlistProvider() => new(LaunchDaemonsDirectory);

    /// <summary>
    /// Gets the jobs of the folder; files that can't be read as a property list dictionary are skipped.
    /// </summary>
    public IReadOnlyList<PlistFile> GetPlists()
    {
        if (!Directory.Exists(_directory))
            return [];
        var plists = new List<PlistFile>();
        foreach (var filePath in Directory.EnumerateFiles(_directory, "*" + Extension))
        {
            try
            {
                using var stream = File.OpenRead(filePath);
                var (values, _) = PlistDataFormatter.Instance.Deserialize(stream);
                plists.Add(new PlistFile(EntryPath.FromCurrentPlatform(filePath), (Dictionary<string, object>)values));
            }
            catch (Exception ex)
            {
                Log9.WriteDebug($"Skipping {filePath}: {ex.Message}");
            }
        }
        return plists;
    }

    /// <summary>
    /// Creates a new job (saved by <see cref="Save"/>), labelled after <paramref name="name"/>; its file name is
    /// the label, made unique in the folder.
    /// </summary>
    public PlistFile CreatePlist(string name)
    {
        // launchd labels are file names too: keep letters, digits, dots, underscores and dashes
        var baseName = new string(name.Select(c => char.IsAsciiLetterOrDigit(c) || c is '.' or '_' or '-' ? c : '-').ToArray());
        var label = baseName;
        for (var index = 2; File.Exists(GetFilePath(label)); index++)
            label = $"{baseName}.{index}";
        return new PlistFile(EntryPath.FromCurrentPlatform(GetFilePath(label)), label);
    }

    private string GetFilePath(string label) => System.IO.Path.Combine(_directory, label + Extension);

    /// <summary>
    /// Writes the job to its file and (re)loads it into launchd, which may start it at once.
    /// </summary>
    public void Save(PlistFile plistFile)
    {
        var filePath = plistFile.Path.ToString();
        Directory.CreateDirectory(_directory);
        using (var stream = File.Create(filePath))
            PlistDataFormatter.Instance.Serialize(stream, plistFile.ToDictionary());
        // a job already loaded keeps its old definition until unloaded
        Launchctl("unload", filePath);
        Launchctl("load", "-w", filePath);
    }

    /// <summary>
    /// Unloads the job from launchd and deletes its file.
    /// </summary>
    public void Delete(PlistFile plistFile)
    {
        var filePath = plistFile.Path.ToString();
        Launchctl("unload", "-w", filePath);
        if (File.Exists(filePath))
            File.Delete(filePath);
    }

    private static void Launchctl(params string[] arguments)
    {
        var (exitCode, output) = ProcessUtility.Run("launchctl", CommandLineArguments.FromArguments(arguments));
        if (exitCode != 0)
            Log9.WriteDebug($"launchctl {string.Join(" ", arguments)} returned {exitCode}: {output}");
    }
}
