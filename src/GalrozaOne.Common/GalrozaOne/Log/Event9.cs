/*
 * Declares a fixed tree of log event descriptors as static readonly fields and attaches English
 * and French display texts to some of them. Two branches hang off VoidLog9EventDescriptor.Root:
 * LogRoot, which groups the raw, persistent and summary log channels, and Root, which holds
 * connection, proxy and filesystem events. Each field is built by calling SubEvent on a field
 * declared above it, and C# runs static initializers in textual order, so a parent must always
 * precede its children. Once every initializer has run, the static constructor adds the
 * descriptions, and the legacy properties at the end return three of these same field instances
 * under older names.
 */
using GalrozaOne.Annotations;
using GalrozaOne.Drawing;
using GalrozaOne.Log.Descriptors;
using GalrozaOne.Values;

namespace GalrozaOne.Log;

/// <summary>
/// These are the event declaration
/// </summary>
[EventPart]
public static class Event9
{
    // LogRootRaw, events directly linked to the "log" event, as is, without any categorization or transformation
    // LogRootPersistent, events to be logged on persistent storages as error files
    // LogRootSummaryRaw, events to be logged to a summary trace (text->gui|file), as is
    // LogRootPersistentException, exceptions to be logged on permanent storages
    public static readonly VoidLog9EventDescriptor LogRoot = VoidLog9EventDescriptor.Root.SubEvent(0, "log root", RgbColor.FromRgb(192, 192, 192), null, Log9Kind.GroupSuffix);
    /// <summary>
    /// Moving any of these lines above LogRoot would make SubEvent run on a null field during type
    /// initialization, so the whole class would fail to load.
    /// </summary>
    public static readonly VoidLog9EventDescriptor LogRootRaw = LogRoot.SubEvent(0, "raw");
    /// <summary>
    /// The first argument repeats across parents in this file, for example LogRootPersistent and
    /// its exception child are both 1, and LogRoot and LogRootRaw are both 0, so it only needs to
    /// differ among siblings of one parent.
    /// </summary>
    public static readonly VoidLog9EventDescriptor LogRootPersistent = LogRoot.SubEvent(1, "persistent");
    /// <summary>
    /// SubEvent&lt;ExceptionValue&gt; turns the untyped persistent branch into a typed descriptor
    /// carrying an ExceptionValue payload; it sits below LogRootPersistent, not directly below
    /// LogRoot, and is the only Log9Level.Error event under LogRoot.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<ExceptionValue> LogRootPersistentException = LogRootPersistent.SubEvent<ExceptionValue>(1, "exception", null, Log9Level.Error);
    /// <summary>
    /// Color and level are passed as null so the fifth argument can set Log9Kind.Info, unlike the
    /// Log9Kind.GroupSuffix given to LogRoot.
    /// </summary>
    public static readonly VoidLog9EventDescriptor LogRootSummaryRaw = LogRoot.SubEvent(2, "summary-raw", null, null, Log9Kind.Info);

    // log level other sub-events
    public static readonly VoidLog9EventDescriptor Root = VoidLog9EventDescriptor.Root.SubEvent(1, "root");

    /// <summary>
    /// Root's children use 1, 2 and 9; Connection gets a color but no sub-events and no
    /// descriptions in this file.
    /// </summary>
    public static readonly VoidLog9EventDescriptor Connection = Root.SubEvent(1, "connection", RgbColor.FromRgb(80, 80, 255));
    /// <summary>
    /// Proxy is the only descriptor here given Log9Level.Info.
    /// </summary>
    public static readonly VoidLog9EventDescriptor Proxy = Root.SubEvent(2, "proxy", RgbColor.FromRgb(64, 64, 192), Log9Level.Info);
    /// <summary>
    /// The none branch and its auto and explicit children stay untyped, whereas the wpad, pac,
    /// direct and error branches carry a ProxyValue payload.
    /// </summary>
    public static readonly VoidLog9EventDescriptor ProxyNone = Proxy.SubEvent(1, "none");
    public static readonly VoidLog9EventDescriptor ProxyNoneAuto = ProxyNone.SubEvent(1, "auto");
    public static readonly VoidLog9EventDescriptor ProxyNoneExplicit = ProxyNone.SubEvent(2, "explicit");
    /// <summary>
    /// The generic SubEvent&lt;ProxyValue&gt; is where the payload type is introduced; descendants
    /// below it are created with the non-generic call.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<ProxyValue> ProxyWpad = Proxy.SubEvent<ProxyValue>(2, "wpad");
    /// <summary>
    /// Calling SubEvent without a type argument on a typed descriptor yields
    /// ValueLog9EventDescriptor&lt;ProxyValue&gt;, as the declared field type shows, so descendants
    /// keep the payload type. Every proxy mode uses the same auto = 1, explicit = 2 pair.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<ProxyValue> ProxyWpadAuto = ProxyWpad.SubEvent(1, "auto");
    public static readonly ValueLog9EventDescriptor<ProxyValue> ProxyWpadExplicit = ProxyWpad.SubEvent(2, "explicit");
    public static readonly ValueLog9EventDescriptor<ProxyValue> ProxyPac = Proxy.SubEvent<ProxyValue>(3, "pac");
    public static readonly ValueLog9EventDescriptor<ProxyValue> ProxyPacAuto = ProxyPac.SubEvent(1, "auto");
    public static readonly ValueLog9EventDescriptor<ProxyValue> ProxyPacExplicit = ProxyPac.SubEvent(2, "explicit");
    public static readonly ValueLog9EventDescriptor<ProxyValue> ProxyDirect = Proxy.SubEvent<ProxyValue>(4, "direct");
    public static readonly ValueLog9EventDescriptor<ProxyValue> ProxyDirectAuto = ProxyDirect.SubEvent(1, "auto");
    public static readonly ValueLog9EventDescriptor<ProxyValue> ProxyDirectExplicit = ProxyDirect.SubEvent(2, "explicit");
    /// <summary>
    /// Number 9 leaves a gap after direct's 4; this is the only proxy descriptor at Log9Level.Error
    /// and the only proxy event that receives descriptions in the static constructor.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<ProxyValue> ProxyError = Proxy.SubEvent<ProxyValue>(9, "error", null, Log9Level.Error);

    #region Filesystem
    /// <summary>
    /// Filesystem itself is untyped; its two children, snapshot error and file error, each
    /// introduce a PathValue payload and Log9Level.Error through SubEvent&lt;PathValue&gt;.
    /// </summary>
    public static readonly VoidLog9EventDescriptor Filesystem = Root.SubEvent(9, "filesystem", RgbColor.FromRgb(80, 192, 255));
    /// <summary>
    /// Its ten children pass only a number and a name, are numbered 1 to 10 without gaps and are
    /// typed ValueLog9EventDescriptor&lt;PathValue&gt;; each gets an English and a French text
    /// below.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<PathValue> FilesystemSnapshotError = Filesystem.SubEvent<PathValue>(1, "snapshot error", null, Log9Level.Error);
    public static readonly ValueLog9EventDescriptor<PathValue> FilesystemSnapshotErrorUnknown = FilesystemSnapshotError.SubEvent(1, "unknown");
    public static readonly ValueLog9EventDescriptor<PathValue> FilesystemSnapshotErrorCantLoadProvider = FilesystemSnapshotError.SubEvent(2, "can't load provider");
    public static readonly ValueLog9EventDescriptor<PathValue> FilesystemSnapshotErrorBadProviderState = FilesystemSnapshotError.SubEvent(3, "bad provider state");
    public static readonly ValueLog9EventDescriptor<PathValue> FilesystemSnapshotErrorInsufficientStorage = FilesystemSnapshotError.SubEvent(4, "insufficient storage");
    public static readonly ValueLog9EventDescriptor<PathValue> FilesystemSnapshotErrorOtherSnapshotInProgress = FilesystemSnapshotError.SubEvent(5, "other snapshot in progress");
    public static readonly ValueLog9EventDescriptor<PathValue> FilesystemSnapshotErrorObjectNotFound = FilesystemSnapshotError.SubEvent(6, "object not found");
    public static readonly ValueLog9EventDescriptor<PathValue> FilesystemSnapshotErrorInsufficientPrivileges = FilesystemSnapshotError.SubEvent(7, "insufficient privileges");
    public static readonly ValueLog9EventDescriptor<PathValue> FilesystemSnapshotErrorTimeout = FilesystemSnapshotError.SubEvent(8, "timeout");
    public static readonly ValueLog9EventDescriptor<PathValue> FilesystemSnapshotErrorCantAccessVssProvider = FilesystemSnapshotError.SubEvent(9, "can't access vss provider");
    public static readonly ValueLog9EventDescriptor<PathValue> FilesystemSnapshotErrorComponentFileNotFound = FilesystemSnapshotError.SubEvent(10, "component file not found");
    /// <summary>
    /// Unlike snapshot error, file error also sets its own color; it has eleven direct children
    /// numbered 1 to 11, and technical and not found have children of their own, fourteen
    /// descendants in all.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<PathValue> FilesystemFileError = Filesystem.SubEvent<PathValue>(2, "file error", RgbColor.FromRgb(240, 240, 0), Log9Level.Error);
    public static readonly ValueLog9EventDescriptor<PathValue> FilesystemFileErrorConnection = FilesystemFileError.SubEvent(1, "connection");
    public static readonly ValueLog9EventDescriptor<PathValue> FilesystemFileErrorCorruption = FilesystemFileError.SubEvent(2, "corruption");
    public static readonly ValueLog9EventDescriptor<PathValue> FilesystemFileErrorSecurity = FilesystemFileError.SubEvent(3, "security");
    public static readonly ValueLog9EventDescriptor<PathValue> FilesystemFileErrorTechnical = FilesystemFileError.SubEvent(4, "technical");
    /// <summary>
    /// Third level: built from FilesystemFileErrorTechnical, so that field must stay above it; the
    /// number restarts at 1 under this parent.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<PathValue> FilesystemFileErrorTechnicalIo = FilesystemFileErrorTechnical.SubEvent(1, "IO");
    public static readonly ValueLog9EventDescriptor<PathValue> FilesystemFileErrorNotFound = FilesystemFileError.SubEvent(5, "not found");
    /// <summary>
    /// Not found has two children, volume and component, numbered 1 and 2 under it.
    /// </summary>
    public static readonly ValueLog9EventDescriptor<PathValue> FilesystemFileErrorNotFoundVolume = FilesystemFileErrorNotFound.SubEvent(1, "volume");
    public static readonly ValueLog9EventDescriptor<PathValue> FilesystemFileErrorNotFoundComponent = FilesystemFileErrorNotFound.SubEvent(2, "component");
    public static readonly ValueLog9EventDescriptor<PathValue> FilesystemFileErrorAlreadyExists = FilesystemFileError.SubEvent(6, "already exists");
    public static readonly ValueLog9EventDescriptor<PathValue> FilesystemFileErrorSharingViolation = FilesystemFileError.SubEvent(7, "sharing violation");
    public static readonly ValueLog9EventDescriptor<PathValue> FilesystemFileErrorNotEmpty = FilesystemFileError.SubEvent(8, "not empty");
    public static readonly ValueLog9EventDescriptor<PathValue> FilesystemFileErrorPathTooLong = FilesystemFileError.SubEvent(9, "path too long");
    public static readonly ValueLog9EventDescriptor<PathValue> FilesystemFileErrorUnsupported = FilesystemFileError.SubEvent(10, "unsupported");
    public static readonly ValueLog9EventDescriptor<PathValue> FilesystemFileErrorRctUnavailable = FilesystemFileError.SubEvent(11, "RCT unavailable");

    /// <summary>
    /// Because the class has an explicit static constructor, every field initializer above has
    /// already run when this body starts, so each AddDescription call sees a built descriptor. All
    /// English texts are added first, then French texts for exactly the same descriptors, which
    /// lets a maintainer check coverage by comparing the two blocks.
    /// </summary>
    static Event9()
    {
        // Important events, that will be sent to the user
        LogRootPersistent.AddDescription("en", "log", null, null, Log9EventDescriptionKind.Default);
        // The persistent branch and its exception child both get texts, while LogRoot and
        // LogRootRaw get none in either language.
        LogRootPersistentException.AddDescription("en", "error", null, null, Log9EventDescriptionKind.Default);
        LogRootSummaryRaw.AddDescription("en", "log", null, null, Log9EventDescriptionKind.Default);

        // The other proxy descriptors have no text in this constructor.
        ProxyError.AddDescription("en", "proxy definition load error", null, null, Log9EventDescriptionKind.Default);

        // The group has its own generic text and each child repeats that prefix with the cause in
        // parentheses, e.g. the timeout child becomes "snapshot error (timeout)".
        FilesystemSnapshotError.AddDescription("en", "snapshot error", null, null, Log9EventDescriptionKind.Default);
        FilesystemSnapshotErrorUnknown.AddDescription("en", "snapshot error (unknown error)", null, null, Log9EventDescriptionKind.Default);
        FilesystemSnapshotErrorCantLoadProvider.AddDescription("en", "snapshot error (can’t load provider)", null, null, Log9EventDescriptionKind.Default);
        // The user text speaks of a VSS writer in bad state, wording that differs from the field
        // name; the French text for this field uses the same wording.
        FilesystemSnapshotErrorBadProviderState.AddDescription("en", "snapshot error (a VSS writer reports itself as in bad state)", null, null, Log9EventDescriptionKind.Default);
        FilesystemSnapshotErrorInsufficientStorage.AddDescription("en", "snapshot error (not enough space)", null, null, Log9EventDescriptionKind.Default);
        FilesystemSnapshotErrorOtherSnapshotInProgress.AddDescription("en", "snapshot error (another snapshot is in progress)", null, null, Log9EventDescriptionKind.Default);
        FilesystemSnapshotErrorObjectNotFound.AddDescription("en", "snapshot error (snapshot object not found)", null, null, Log9EventDescriptionKind.Default);
        FilesystemSnapshotErrorInsufficientPrivileges.AddDescription("en", "snapshot error (insufficient privileges)", null, null, Log9EventDescriptionKind.Default);
        FilesystemSnapshotErrorTimeout.AddDescription("en", "snapshot error (timeout)", null, null, Log9EventDescriptionKind.Default);
        FilesystemSnapshotErrorCantAccessVssProvider.AddDescription("en", "snapshot error (can't access the vss provider)", null, null, Log9EventDescriptionKind.Default);
        FilesystemSnapshotErrorComponentFileNotFound.AddDescription("en", "snapshot error (a file involved in snapshot was not found)", null, null, Log9EventDescriptionKind.Default);

        // File error texts follow no single pattern: some reuse the "file error (...)" prefix
        // while others, such as security or sharing violation, are standalone phrases.
        FilesystemFileError.AddDescription("en", "file error", null, null, Log9EventDescriptionKind.Default);
        FilesystemFileErrorConnection.AddDescription("en", "file error (connection)", null, null, Log9EventDescriptionKind.Default);
        FilesystemFileErrorCorruption.AddDescription("en", "file error (corrupted)", null, null, Log9EventDescriptionKind.Default);
        FilesystemFileErrorSecurity.AddDescription("en", "insufficient rights", null, null, Log9EventDescriptionKind.Default);
        // Technical reuses the parent's exact text, so its description alone does not tell the two
        // events apart; only its IO child adds a specific message.
        FilesystemFileErrorTechnical.AddDescription("en", "file error", null, null, Log9EventDescriptionKind.Default);
        FilesystemFileErrorTechnicalIo.AddDescription("en", "I/O error", null, null, Log9EventDescriptionKind.Default);
        FilesystemFileErrorNotFound.AddDescription("en", "not found", null, null, Log9EventDescriptionKind.Default);
        FilesystemFileErrorNotFoundVolume.AddDescription("en", "volume not found", null, null, Log9EventDescriptionKind.Default);
        FilesystemFileErrorNotFoundComponent.AddDescription("en", "component not found", null, null, Log9EventDescriptionKind.Default);
        FilesystemFileErrorAlreadyExists.AddDescription("en", "already exists", null, null, Log9EventDescriptionKind.Default);
        // The only calls in this file that fill the third and fourth arguments, a relative path
        // and a caption for it; both languages pass the same path with a translated caption.
        FilesystemFileErrorSharingViolation.AddDescription("en", "sharing violation", "backup/faq/sharingviolation", "About sharing violation", Log9EventDescriptionKind.Default);
        FilesystemFileErrorNotEmpty.AddDescription("en", "file error (not empty)", null, null, Log9EventDescriptionKind.Default);
        FilesystemFileErrorPathTooLong.AddDescription("en", "file error (path too long)", null, null, Log9EventDescriptionKind.Default);
        FilesystemFileErrorUnsupported.AddDescription("en", "unsupported operation", null, null, Log9EventDescriptionKind.Default);
        // Last English text, and the only one phrased as an instruction to the user.
        FilesystemFileErrorRctUnavailable.AddDescription("en", "RCT is unavailable for this file, please enable it", null, null, Log9EventDescriptionKind.Default);
        // The French block starts here and mirrors the English one descriptor for descriptor in
        // the same order, with "fr" as the language tag.
        LogRootPersistent.AddDescription("fr", "journal", null, null, Log9EventDescriptionKind.Default);
        LogRootPersistentException.AddDescription("fr", "erreur", null, null, Log9EventDescriptionKind.Default);
        LogRootSummaryRaw.AddDescription("fr", "journal", null, null, Log9EventDescriptionKind.Default);

        ProxyError.AddDescription("fr", "erreur au chargement de la définition du proxy", null, null, Log9EventDescriptionKind.Default);

        // Same prefix-plus-cause pattern as in English, with "erreur de snapshot" as the prefix.
        FilesystemSnapshotError.AddDescription("fr", "erreur de snapshot", null, null, Log9EventDescriptionKind.Default);
        FilesystemSnapshotErrorUnknown.AddDescription("fr", "erreur de snapshot (erreur non identifiée)", null, null, Log9EventDescriptionKind.Default);
        FilesystemSnapshotErrorCantLoadProvider.AddDescription("fr", "erreur de snapshot (impossible de charger un service)", null, null, Log9EventDescriptionKind.Default);
        FilesystemSnapshotErrorBadProviderState.AddDescription("fr", "erreur de snapshot (un writer VSS indique être dans un état indéterminé)", null, null, Log9EventDescriptionKind.Default);
        FilesystemSnapshotErrorInsufficientStorage.AddDescription("fr", "erreur de snapshot (espace insuffisant)", null, null, Log9EventDescriptionKind.Default);
        FilesystemSnapshotErrorOtherSnapshotInProgress.AddDescription("fr", "erreur de snapshot (un autre snapshot est en cours)", null, null, Log9EventDescriptionKind.Default);
        FilesystemSnapshotErrorObjectNotFound.AddDescription("fr", "erreur de snapshot (objet non trouvé pour le cliché)", null, null, Log9EventDescriptionKind.Default);
        FilesystemSnapshotErrorInsufficientPrivileges.AddDescription("fr", "erreur de snapshot (privileges insuffisants)", null, null, Log9EventDescriptionKind.Default);
        FilesystemSnapshotErrorTimeout.AddDescription("fr", "erreur de snapshot (délai trop long)", null, null, Log9EventDescriptionKind.Default);
        FilesystemSnapshotErrorCantAccessVssProvider.AddDescription("fr", "erreur de snapshot (impossible d'accéder au VSS)", null, null, Log9EventDescriptionKind.Default);
        FilesystemSnapshotErrorComponentFileNotFound.AddDescription("fr", "erreur de snapshot (un fichier impliqué dans le cliché n’a pas été trouvé)", null, null, Log9EventDescriptionKind.Default);

        FilesystemFileError.AddDescription("fr", "erreur fichier", null, null, Log9EventDescriptionKind.Default);
        FilesystemFileErrorConnection.AddDescription("fr", "erreur fichier (connexion)", null, null, Log9EventDescriptionKind.Default);
        FilesystemFileErrorCorruption.AddDescription("fr", "erreur fichier (corrompu)", null, null, Log9EventDescriptionKind.Default);
        FilesystemFileErrorSecurity.AddDescription("fr", "droits insuffisants", null, null, Log9EventDescriptionKind.Default);
        // As in English, technical shares the parent's text "erreur fichier".
        FilesystemFileErrorTechnical.AddDescription("fr", "erreur fichier", null, null, Log9EventDescriptionKind.Default);
        FilesystemFileErrorTechnicalIo.AddDescription("fr", "erreur E/S", null, null, Log9EventDescriptionKind.Default);
        FilesystemFileErrorNotFound.AddDescription("fr", "non trouvé", null, null, Log9EventDescriptionKind.Default);
        FilesystemFileErrorNotFoundVolume.AddDescription("fr", "volume non trouvé", null, null, Log9EventDescriptionKind.Default);
        FilesystemFileErrorNotFoundComponent.AddDescription("fr", "composant non trouvé", null, null, Log9EventDescriptionKind.Default);
        FilesystemFileErrorAlreadyExists.AddDescription("fr", "existe déjà", null, null, Log9EventDescriptionKind.Default);
        FilesystemFileErrorSharingViolation.AddDescription("fr", "violation de partage", "backup/faq/sharingviolation", "À propos des violations de partage", Log9EventDescriptionKind.Default);
        FilesystemFileErrorNotEmpty.AddDescription("fr", "erreur fichier (non vide)", null, null, Log9EventDescriptionKind.Default);
        FilesystemFileErrorPathTooLong.AddDescription("fr", "erreur fichier (chemin trop long)", null, null, Log9EventDescriptionKind.Default);
        FilesystemFileErrorUnsupported.AddDescription("fr", "opération non supportée", null, null, Log9EventDescriptionKind.Default);
        // Final call; a descriptor added above gets no text in either language unless calls are
        // added to both blocks.
        FilesystemFileErrorRctUnavailable.AddDescription("fr", "le RCT est désactivé pour ce fichier, veuillez l’activer", null, null, Log9EventDescriptionKind.Default);
    }
    #endregion

    #region Legacy
    /// <summary>
    /// Gets the log root, for raw events.
    /// </summary>
    /// <value>The log root event.</value>
    public static VoidLog9EventDescriptor Log => LogRootRaw;

    /// <summary>
    /// Gets the log root, for persistent events.
    /// </summary>
    /// <value>The persistent log root event.</value>
    public static VoidLog9EventDescriptor PersistentLog => LogRootPersistent;

    /// <summary>
    /// Gets the log root, for persistent exceptions.
    /// </summary>
    /// <value>The persistent exception root event.</value>
    public static ValueLog9EventDescriptor<ExceptionValue> PersistentException => LogRootPersistentException;
    #endregion
}
