using GalrozaOne.Collections;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Serialization;
using GalrozaOne.Time;
using GalrozaOne.Utility;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.Serialization;

namespace GalrozaOne.Core.Objects.Supervision;

[DataContract(Name = "SupervisionConfiguration")]
public class SupervisionConfiguration :
	ICloneable
{
	private static readonly SupervisionAccountConfiguration EmptyConfiguration = new SupervisionAccountConfiguration((AccountName?)null);

	// managed/event
	private readonly Dictionary<(AccountName AccountName, bool Inherit, string ID), SupervisionEventConfiguration> _events = new();

	// configurations: per account
	private readonly IDictionary<NonNullKey<AccountName>, SupervisionAccountConfiguration> _configurations = new Dictionary<NonNullKey<AccountName>, SupervisionAccountConfiguration>();

	/// <summary>
	/// Gets the events.
	/// </summary>
	/// <value>
	/// The events.
	/// </value>
	private Dictionary<(AccountName AccountName, bool Inherit, string ID), SupervisionEventConfiguration> Events => _events;

	/// <summary>
	/// Gets the serializable events.
	/// </summary>
	/// <value>
	/// The serializable events.
	/// </value>
	[DataMember(Name = "Events", EmitDefaultValue = false)]
	public SupervisionEventConfiguration[]? SerializableEvents
	{
		get => GetSerializableEvents();
		set
		{
			// Expired overrides are dropped on load, so they are never kept in memory and are not
			// written back by a later save.
			var now = Time.Now.DateTimeOffset;
			lock (Events)
			{
				// The setter replaces the whole set, including when null is given, which leaves it
				// empty.
				Events.Clear();
				if (value == null)
					return;
				value.Where(c => DateTimeOffsetUtility.IsExpired(c.Expiry, now) != true).ForEach(StoreEventConfiguration);
			}
		}
	}

	/// <summary>
	/// Gets the serializable events.
	/// </summary>
	/// <returns></returns>
	private SupervisionEventConfiguration[] GetSerializableEvents()
	{
		var now = Time.Now.DateTimeOffset;
		lock (Events)
			return Events.Values.Where(c => DateTimeOffsetUtility.IsExpired(c.Expiry, now) != true).ToArray();
	}

	/// <summary>
	/// Gets the configurations.
	/// </summary>
	/// <value>
	/// The configuration.
	/// </value>
	public IDictionary<NonNullKey<AccountName>, SupervisionAccountConfiguration> Configurations => _configurations;

	/// <summary>
	/// Gets the serializable configurations.
	/// </summary>
	/// <value>
	/// The serializable configurations.
	/// </value>
	[DataMember(Name = "Configurations")]
	public SupervisionAccountConfiguration[] SerializableConfigurations
	{
		get => GetSerializableConfigurations();
		set
		{
			lock (Configurations)
			{
				Configurations.Clear();
				if (value == null)
					return;
				value.ForEach(Add);
			}
		}
	}

	/// <summary>
	/// Gets the serializable configurations.
	/// </summary>
	private SupervisionAccountConfiguration[] GetSerializableConfigurations()
	{
		lock (Configurations)
			return Configurations.Values.ToArray();
	}

	/// <summary>
	/// Changes the priority for the account with the specified identifier.
	/// </summary>
	/// <param name="accountName">Name of the account.</param>
	/// <param name="applyToDescendants">if set to <c>true</c> apply to descendants.</param>
	/// <param name="id">The identifier.</param>
	/// <param name="newPriority">The new priority.</param>
	/// <param name="expiry"></param>
	/// <returns></returns>
	public SupervisionEventConfiguration ChangePriority(AccountName accountName, bool applyToDescendants, string id, PriorityLevel newPriority, DateTimeOffset? expiry = null)
	{
		lock (Events)
		{
			// An inherited override replaces every override for the same ID on this account and
			// its descendants, so the new one is not shadowed by a more specific entry below it.
			if (applyToDescendants)
				Events
					.Where(kv => kv.Key.ID == id && kv.Key.AccountName.IsSelfOrDescendant(accountName))
					.Select(kv => kv.Key)
					.ToImmutableArray()
					.ForEach(_ => Events.Remove(_));
			var evt = new SupervisionEventConfiguration(accountName, applyToDescendants, id, newPriority, expiry);
			StoreEventConfiguration(evt);
			return evt;
		}
	}

	/// <summary>
	/// Stores the event.
	/// </summary>
	/// <param name="evt">The event.</param>
	private void StoreEventConfiguration(SupervisionEventConfiguration evt)
	{
		// The key is (account, inherit, ID), so an exact override and an inherited one for the
		// same account and ID can coexist.
		Events[(evt.AccountName, evt.Inherit, evt.ID)] = evt;
	}

	/// <summary>
	/// Adds or updates the specified configuration.
	/// </summary>
	/// <param name="configuration">The configuration.</param>
	public void Add(SupervisionAccountConfiguration configuration)
	{
		lock (Configurations)
			Configurations[configuration.AccountName] = configuration;
	}

	/// <summary>
	/// Resets the priority for the specified id.<br/>
	/// This function looks for the ID at the current accoung name.<br/>
	/// If not found, then it tries without the self account recursively (therefore trying to remove it all way to the parent).<br/>
	/// Otherwise, nothing is removed at all.
	/// </summary>
	/// <param name="accountName">The identifier.</param>
	/// <param name="id">The identifier.</param>
	/// <returns></returns>
	public SupervisionEventID ResetPriority(AccountName accountName, string id)
	{
		// Removal mirrors the lookup order but stops at the first hit, so only the most specific
		// override is reset and a broader one may then take effect.
		lock (Events)
		{
			if (accountName == null)
				return Events.Remove((null, true, id)) ? new SupervisionEventID(null, id) : null;
			if (Events.Remove((accountName, false, id)))
				return new SupervisionEventID(accountName, id);
			foreach (var parentAccountName in accountName.GetSelfAndAncestors(null))
				if (Events.Remove((parentAccountName, true, id)))
					return new SupervisionEventID(parentAccountName, id);
		}
		return null;
	}

	/// <summary>
	/// Tries the get event for the specified name and ID.
	/// </summary>
	/// <param name="accountName">The name.</param>
	/// <param name="id">The identifier.</param>
	/// <returns></returns>
	public SupervisionEventConfiguration TryGetEvent(AccountName accountName, string id)
	{
		lock (Events)
		{
			var now = Time.Now.DateTimeOffset;
			// Expired entries are skipped rather than removed, so a more general live override can
			// still apply when a specific one has lapsed.
			return GetMatching(accountName, id).FirstOrDefault(a => DateTimeOffsetUtility.IsExpired(a.Expiry, now) != true);
		}
	}

	/// <summary>
	/// Gets the matching events.
	/// </summary>
	private IEnumerable<SupervisionEventConfiguration> GetMatching(AccountName accountName, string id)
	{
		return GetMatchingKeys(accountName, id)
			.Select(TryGetEvent)
			.Where(e => e != null);
	}

	/// <summary>
	/// Gets the matching keys.
	/// </summary>
	/// <param name="accountName">Name of the account.</param>
	/// <param name="id">The identifier.</param>
	/// <returns></returns>
	private static IEnumerable<(AccountName AccountName, bool Inherit, string ID)> GetMatchingKeys(AccountName? accountName, string id)
	{
		// Lookup order, most specific first: the exact account with Inherit false, then the
		// account and each ancestor with Inherit true, then the global (null account) inherited
		// entry. For "a/b" this yields (a/b,false), (a/b,true), (a,true), ..., (null,true).
		return (accountName, false, id).ToSingleton().Concat(
				accountName.GetSelfAndAncestors(null).Select(parentAccountName => (parentAccountName, true, id)))
			.Concat(((AccountName?)null, true, id).ToSingleton());
	}

	/// <summary>
	/// Gets the priority override for the specified identity.
	/// </summary>
	/// <param name="accountName">Name of the account.</param>
	/// <param name="id">The identifier.</param>
	/// <returns></returns>
	public PriorityLevel? GetPriorityOverride(AccountName accountName, string id)
	{
		return TryGetEvent(accountName, id)?.NewPriority;
	}

	/// <summary>
	/// Gets the configuration for the specified username.
	/// </summary>
	/// <param name="accountName">Name of the account.</param>
	/// <returns></returns>
	public SupervisionAccountConfiguration GetConfiguration(AccountName? accountName)
	{
		lock (Configurations)
			return Configurations.TryGetOrDefault(accountName) ?? Configurations.TryGetOrDefault((AccountName?)null) ?? EmptyConfiguration;
	}

	/// <summary>
	/// Tries to load the file configuration.
	/// </summary>
	/// <param name="keyringsFileSystem">The key ring file system.</param>
	/// <returns></returns>
	public static SupervisionConfiguration? TryLoad(IFileSystem9 keyringsFileSystem)
	{
		// The newer file name is tried first, the older one only when the first cannot be loaded.
		return Load(keyringsFileSystem, "supervision-configuration.json")
			?? Load(keyringsFileSystem, "supervision.json");
	}

	/// <summary>
	/// Loads the specified key ring file system.
	/// </summary>
	/// <param name="keyringsFileSystem">The key ring file system.</param>
	/// <param name="name">The name.</param>
	/// <returns></returns>
	private static SupervisionConfiguration? Load(IFileSystem9 keyringsFileSystem, string name)
	{
		try
		{
			// Only file system errors mean "not loaded"; other exceptions, such as malformed JSON,
			// propagate.
			return keyringsFileSystem.Load<SupervisionConfiguration>(EntryPath.Relative(name));
		}
		catch (FileSystem9Exception)
		{
		}
		return null;
	}

	/// <summary>
	/// Saves the specified configuration.
	/// </summary>
	/// <param name="keyringsFileSystem">The key ring file system.</param>
	public void Save(IFileSystem9 keyringsFileSystem)
	{
		// The new file is written before the older one is removed, so a failure in between still
		// leaves a readable configuration.
		keyringsFileSystem.Save(this, EntryPath.Relative("supervision-configuration.json"));
		var supervisionPath = EntryPath.Relative("supervision.json");
		if (keyringsFileSystem.Exists(supervisionPath))
			keyringsFileSystem.TryRemove(supervisionPath);
	}

	/// <summary>
	/// Clone this instance.
	/// </summary>
	/// <returns></returns>
	public SupervisionConfiguration Clone()
	{
		var clone = new SupervisionConfiguration();
		// Copying through the serializable properties gives the clone its own dictionaries and
		// drops expired overrides, but the configuration objects themselves are shared.
		clone.SerializableConfigurations = SerializableConfigurations;
		clone.SerializableEvents = SerializableEvents;
		return clone!;
	}

	/// <summary>
	/// Creates a new object that is a copy of the current instance.
	/// </summary>
	/// <returns>
	/// A new object that is a copy of this instance.
	/// </returns>
	object ICloneable.Clone() => Clone();

	/// <summary>
	/// Tries the get event.
	/// </summary>
	/// <param name="key">The key.</param>
	/// <returns></returns>
	private SupervisionEventConfiguration? TryGetEvent((AccountName, bool, string) key)
	{
		// Called within the caller's lock on Events, which it does not take itself.
		return Events.TryGetOrDefault(key);
	}
}
