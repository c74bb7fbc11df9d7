/*
 * Holds the options of one restore session on top of the shared transfer-session state, and gives
 * the session value semantics. The options are set through getter and setter pairs. Clone copies
 * them through the protected copy constructor. Equality, hashing and printing handle them field by
 * field after the base class has handled its own part. Lock handling takes and refreshes a lock
 * under one fixed origin, and the Prilanix API hook writes a keep-alive log entry before that
 * refresh.
 */
using GalrozaOne.Backup.Core;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Text;
using GalrozaOne.Core.Configuration;
using static GalrozaOne.Core.Log.CoreEvent9;
using GalrozaOne.IO.FS9;
using GalrozaOne.Server;
using GalrozaOne.Server.Objects;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core.Objects.Network;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Core.Objects.Storage;
using GalrozaOne.Server.Client.Http;

/// <summary>
/// Restore session, with its restore options.
/// </summary>
internal sealed class RestoreSession : TransferSession, IEquatable<RestoreSession>
{
	/// <summary>
	/// Restore options. Each has a plain getter and setter below that stores the value with no
	/// checks. All eight take part in copying, equality, hashing and printing, so a new option must
	/// be added to each of those four places.
	/// </summary>
	private EntryPath customRestoreLocation;
	private DateTime? version;
	private ConfigurationCommand startScript;
	private ConfigurationCommand endScript;
	private bool ignoreSecurity;
	private bool registerCurrentHost;
	private DateTime? minimumVersion;
	private bool restoreDeleted;

	/// <summary>
	/// Initializes a new instance as a copy of another one.
	/// </summary>
	/// <summary>
	/// Initializes a new restore session of an account, from a storage.
	/// </summary>
	public RestoreSession(CoreAccount coreAccount, ServerNodes serverNodes, TransferSessionType type, DateTimeOffset? date,
		IEntryConfiguration entryConfiguration, StorageDescriptor9 storageDescriptor, PrilanixClientParameters prilanixClientParameters)
		: base(coreAccount, serverNodes, type, date, entryConfiguration, storageDescriptor, prilanixClientParameters)
	{
	}

	/// <summary>
	/// Clone relies on this constructor, so any field left out here would silently reset to its
	/// default in every cloned session. The base constructor copies the shared transfer state
	/// first.
	/// </summary>
	protected RestoreSession(RestoreSession other) : base(other)
	{
		customRestoreLocation = other.customRestoreLocation;
		version = other.version;
		startScript = other.startScript;
		endScript = other.endScript;
		ignoreSecurity = other.ignoreSecurity;
		registerCurrentHost = other.registerCurrentHost;
		minimumVersion = other.minimumVersion;
		restoreDeleted = other.restoreDeleted;
	}

	/// <summary>
	/// Reports RestoreSession as the concrete type to the base class.
	/// </summary>
	protected override Type ActualType => typeof(RestoreSession);

	public EntryPath GetCustomRestoreLocation()
	{
		return customRestoreLocation;
	}

	public void SetCustomRestoreLocation(EntryPath value)
	{
		customRestoreLocation = value;
	}

	public DateTime? GetVersion()
	{
		return version;
	}

	public void SetVersion(DateTime? value)
	{
		version = value;
	}

	public ConfigurationCommand GetStartScript()
	{
		return startScript;
	}

	public void SetStartScript(ConfigurationCommand value)
	{
		startScript = value;
	}

	public ConfigurationCommand GetEndScript()
	{
		return endScript;
	}

	public void SetEndScript(ConfigurationCommand value)
	{
		endScript = value;
	}

	public bool GetIgnoreSecurity()
	{
		return ignoreSecurity;
	}

	public void SetIgnoreSecurity(bool value)
	{
		ignoreSecurity = value;
	}

	public bool GetRegisterCurrentHost()
	{
		return registerCurrentHost;
	}

	public void SetRegisterCurrentHost(bool value)
	{
		registerCurrentHost = value;
	}

	public DateTime? GetMinimumVersion()
	{
		return minimumVersion;
	}

	public void SetMinimumVersion(DateTime? value)
	{
		minimumVersion = value;
	}

	public bool GetRestoreDeleted()
	{
		return restoreDeleted;
	}

	public void SetRestoreDeleted(bool value)
	{
		restoreDeleted = value;
	}

	/// <summary>
	/// Acquires the restore lock.
	/// </summary>
	public override IDisposable AcquireDefaultLock(out ImmutableArray<Lock> otherLocks)
	{
		// Takes the lock under origin 131174 with the current transfer context. The array passed
		// alongside lists two origins, one of them the lock's own. AcquireLock fills otherLocks.
		return AcquireLock((LockOrigin)131174, out otherLocks, GetTransferContext(), new[] { (LockOrigin)131176, (LockOrigin)131174 });
	}

	/// <summary>
	/// Logs the keep-alive and refreshes the restore lock.
	/// </summary>
	public override void ConfigurePrilanixApi(IDataPrilanixApi9 api9)
	{
		WriteLogEntry(api9, ServiceKeepaliveBackup.GetLog9Entry());
		// Refreshes the lock under the same origin that AcquireDefaultLock takes, so the two
		// origins must stay in step.
		RefreshLock((LockOrigin)131174);
	}

	/// <summary>
	/// Returns a string that represents the current object.
	/// </summary>
	/// <returns>
	/// A string that represents the current object.
	/// </returns>
	public override string ToString()
	{
		var output = new StringBuilder();
		output.Append(nameof(RestoreSession));
		output.Append(" { ");
		// PrintMembers here always returns true, so a space always comes before the closing brace,
		// giving output such as "RestoreSession { ..., RestoreDeleted = False }".
		if (PrintMembers(output))
			output.Append(' ');
		output.Append('}');
		return output.ToString();
	}

	protected override bool PrintMembers(StringBuilder output)
	{
		// A comma is added only when the base class printed something, so the first own member
		// never follows a stray separator.
		if (base.PrintMembers(output))
			output.Append(", ");
		output.Append("CustomRestoreLocation = ");
		// The cast selects Append(object), which appends nothing for a null value.
		output.Append((object)GetCustomRestoreLocation());
		output.Append(", Version = ");
		// A null version prints as an empty string, giving "Version = " followed directly by the
		// next comma.
		output.Append(GetVersion().ToString());
		output.Append(", StartScript = ");
		output.Append((object)GetStartScript());
		output.Append(", EndScript = ");
		output.Append((object)GetEndScript());
		output.Append(", IgnoreSecurity = ");
		output.Append(GetIgnoreSecurity().ToString());
		output.Append(", RegisterCurrentHost = ");
		output.Append(GetRegisterCurrentHost().ToString());
		output.Append(", MinimumVersion = ");
		output.Append(GetMinimumVersion().ToString());
		output.Append(", RestoreDeleted = ");
		output.Append(GetRestoreDeleted().ToString());
		return true;
	}

	public static bool operator !=(RestoreSession left, RestoreSession right)
	{
		return !(left == right);
	}

	public static bool operator ==(RestoreSession left, RestoreSession right)
	{
		// Two nulls or the same instance are equal. A null left side against a non-null right side
		// is not.
		if (ReferenceEquals(left, right))
			return true;
		if (ReferenceEquals(left, null))
			return false;
		return left.Equals(right);
	}

	public override int GetHashCode()
	{
		// Starts from the base hash and folds in the same eight fields that Equals compares. Each
		// field is added and then multiplied by -1521134295, except the last, which is only added.
		// Changing the field order changes every hash.
		int hash = base.GetHashCode() * -1521134295;
		hash = (hash + EqualityComparer<EntryPath>.Default.GetHashCode(customRestoreLocation)) * -1521134295;
		hash = (hash + EqualityComparer<DateTime?>.Default.GetHashCode(version)) * -1521134295;
		hash = (hash + EqualityComparer<ConfigurationCommand>.Default.GetHashCode(startScript)) * -1521134295;
		hash = (hash + EqualityComparer<ConfigurationCommand>.Default.GetHashCode(endScript)) * -1521134295;
		hash = (hash + EqualityComparer<bool>.Default.GetHashCode(ignoreSecurity)) * -1521134295;
		hash = (hash + EqualityComparer<bool>.Default.GetHashCode(registerCurrentHost)) * -1521134295;
		hash = (hash + EqualityComparer<DateTime?>.Default.GetHashCode(minimumVersion)) * -1521134295;
		return hash + EqualityComparer<bool>.Default.GetHashCode(restoreDeleted);
	}

	public override bool Equals(object obj)
	{
		// Because the class is sealed, the cast succeeds only for a RestoreSession. Any other
		// object becomes null.
		return Equals(obj as RestoreSession);
	}

	public sealed override bool Equals(TransferSession other)
	{
		// Comparisons made through the base type are routed through Equals(object), so they end in
		// the RestoreSession comparison below.
		return Equals((object)other);
	}

	public bool Equals(RestoreSession other)
	{
		if (ReferenceEquals(this, other))
			return true;
		// Base state is compared first. The eight restore options are checked only after it
		// matches.
		if (!base.Equals((TransferSession)other))
			return false;
		return EqualityComparer<EntryPath>.Default.Equals(customRestoreLocation, other.customRestoreLocation)
			&& EqualityComparer<DateTime?>.Default.Equals(version, other.version)
			&& EqualityComparer<ConfigurationCommand>.Default.Equals(startScript, other.startScript)
			&& EqualityComparer<ConfigurationCommand>.Default.Equals(endScript, other.endScript)
			&& EqualityComparer<bool>.Default.Equals(ignoreSecurity, other.ignoreSecurity)
			&& EqualityComparer<bool>.Default.Equals(registerCurrentHost, other.registerCurrentHost)
			&& EqualityComparer<DateTime?>.Default.Equals(minimumVersion, other.minimumVersion)
			&& EqualityComparer<bool>.Default.Equals(restoreDeleted, other.restoreDeleted);
	}

	public override RestoreSession Clone()
	{
		// Produces an independent session object through the copy constructor. The option values
		// themselves are assigned as they are, not duplicated.
		return new RestoreSession(this);
	}
}
