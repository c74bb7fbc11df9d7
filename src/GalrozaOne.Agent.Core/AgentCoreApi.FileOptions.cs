/*
 * Builds the per-path file options for the agent API and changes the agent configuration behind
 * them: favorites, local replication targets, credentials and nodes. It also lists local file
 * versions and reports selection sets with usage and RCT flags. BuildFileOptions merges a node's
 * own settings with values inherited from its parent. A setting is marked read-only when its
 * configuration source HasStrategy. Most methods work on the configuration returned by
 * GetAgentConfiguration; the credential setters resolve a per-user configuration through
 * GetAgentConfigurationFor instead.
 */
using FileOptions = GalrozaOne.Backup.Api.Data.FileOptions;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using GalrozaOne.Backup.Api;
using GalrozaOne.Backup.Api.Data;
using GalrozaOne.Backup.Api.Objects;
using GalrozaOne.Core;
using GalrozaOne.Core.Configuration;
using GalrozaOne.Core.Configuration.Filter;
using GalrozaOne.Core.IO;
using GalrozaOne.Drawing;
using GalrozaOne.IO.FS9;
using GalrozaOne.IO.FS9.Exceptions;
using GalrozaOne.Security;
using GalrozaOne.Security.Credentials.Universal;
using GalrozaOne.Security.Secret;
using GalrozaOne.Utility;
using GalrozaOne.Agent.Configuration;

using GalrozaOne.Agent;

/// <summary>
/// Core API
/// </summary>
sealed partial class AgentCoreApi : global::GalrozaOne.Core.Remoting.CoreApi.CoreApi9, IAgentCoreApi9
{
    /// <summary>
    /// Produces a snapshot with three kinds of values: the node's own values, inherited values
    /// taken from parentConfiguration when one is given, and flags passed in by the caller. With a
    /// null parent, every Inherited* field keeps its default.
    /// </summary>
    private FileOptions BuildFileOptions(EntryPath serverPath, bool? hasAttributes, bool hideSecurity,
        IEntryConfiguration nodeConfiguration, bool ignoreChildrenOnly,
        IEntryConfiguration? parentConfiguration, AgentConfiguration agentConfiguration,
        bool localReplicationOnly, bool productionCheckpointsEnabled)
    {
        // Selection sets are read-only as soon as either the add or the remove side comes from a
        // strategy source, not only when both do.
        var options = new FileOptions
        {
            IncludedSelectionSets = nodeConfiguration.AddSelection.Value.ToNullableArray(),
            ExcludedSelectionSets = nodeConfiguration.RemoveSelection.Value.ToNullableArray(),
            AreSelectionSetsReadOnly = nodeConfiguration.AddSelection.Source.HasStrategy()
                                       || nodeConfiguration.RemoveSelection.Source.HasStrategy(),
            ClearFilters = nodeConfiguration.ClearFilters.Value,
        };
        if (parentConfiguration != null)
        {
            options.InheritedInclusionFilters = parentConfiguration.InclusionFilters.Value?.ToArray();
            options.InheritedExclusionFilters = parentConfiguration.ExclusionFilters.Value?.ToArray();
        }

        options.InclusionFilters = nodeConfiguration.InclusionFilters.Value?.ToArray();
        options.ExclusionFilters = nodeConfiguration.ExclusionFilters.Value?.ToArray();
        // When MergeUserFilters is true, filters stay editable even if a strategy supplies them.
        // Otherwise one strategy-sourced filter list is enough to lock both lists.
        options.AreFiltersReadOnly = !agentConfiguration.MergeUserFilters
                                     && (nodeConfiguration.InclusionFilters.Source.HasStrategy()
                                         || nodeConfiguration.ExclusionFilters.Source.HasStrategy());

        // A null rule list gives a null Retention rather than an empty array, so callers can tell
        // "unset" from "no rules".
        options.Retention = nodeConfiguration.RetentionRules.Value?
            .Select(ToRetentionStep)
            .ToArray();

        if (parentConfiguration != null)
        {
            options.InheritedRetention = parentConfiguration.RetentionRules.Value?
                .Select(ToRetentionStep)
                .ToArray();
        }

        options.IsRotationReadOnly = nodeConfiguration.RetentionRules.Source.HasStrategy();

        // These settings may be absent, so they are read with ?. and come out null. The read-only
        // flags compare with == true, so an absent setting counts as editable.
        options.FollowSymlinks = nodeConfiguration.FollowSymlinks?.Value;
        options.IsFollowSymlinksReadonly = nodeConfiguration.FollowSymlinks?.Source.HasStrategy() == true;
        options.OpenSymlinks = nodeConfiguration.OpenSymlinks?.Value;
        options.UseRct = nodeConfiguration.UseRct?.Value;
        options.UseArchiveBit = nodeConfiguration.UseArchiveBit?.Value;
        options.IsOpenSymlinksReadonly = nodeConfiguration.OpenSymlinks?.Source.HasStrategy() == true;
        // The stored credential is cast to PasswordCredential, so any other credential type throws
        // here. The password is sent encrypted for the account public key, and HideSecurity
        // applies only when a credential exists.
        if (nodeConfiguration.Credential.Value != null)
        {
            options.UserAccount = nodeConfiguration.Credential.Value.Name;
            options.InUserPassword = new InSecret<string>(((PasswordCredential)(object)nodeConfiguration.Credential.Value).Password, GetAgentConfiguration().AccountPublicKey);
            options.HideSecurity = hideSecurity;
        }

        options.IsSecurityReadOnly = nodeConfiguration.Credential.Source.HasStrategy();

        if (parentConfiguration?.Credential?.Value != null)
            options.InheritedUserAccount = parentConfiguration.Credential.Value.Name;

        // Sub-options are reported only when the node has at least one raw child and the caller
        // did not ask to ignore children.
        options.HasSubOptions = !ignoreChildrenOnly && nodeConfiguration.RawChildrenNames
                                                    .Any();

        options.IsFavorite = agentConfiguration.Favorites.Contains(serverPath);

        // A null hasAttributes marks a selection-only entry. The same value is passed to the
        // filter engine.
        options.SelectionOnly = hasAttributes == null;
        // Filtering uses only this node's own inclusion and exclusion filters, not the inherited
        // ones. The node is filtered out when the engine does not include it.
        options.IsFilteredOut = !filterEngine.Include(serverPath, hasAttributes,
            nodeConfiguration.InclusionFilters.Value.Select(FileFilter9.Create),
            nodeConfiguration.ExclusionFilters.Value.Select(FileFilter9.Create));

        options.LocalReplicationOnly = localReplicationOnly;
        options.HasProductionCheckpoint = productionCheckpointsEnabled;

        return options;
    }

    /// <inheritdoc />
    FileVersionDetails[]? IAgentCoreApi9.GetLocalFileVersions(EntryPath serverPath, string userName)
    {
        // no versions at all, so let's save time
        if (serverPath.Length <= 2)
            return Array.Empty<FileVersionDetails>();
        // The file system is disposed at the end of the method. ToArray forces the lazy query to
        // run first, while the file system is still open.
        using var fileSystem = CreateUnifiedFileSystem(GetAgentConfiguration());
        // GetVersions may return null, and the method then returns null rather than an empty
        // array. Deleted versions are dropped and null details are removed.
        var versions = fileSystem.GetVersions(serverPath, EntryAccess.EnumerateDirectories);
        return versions?.Where(p => p.State != EntryState.Deleted)
            .Select(p => CreateFileVersionDetails(fileSystem, serverPath, p))
            .Where(p => p != null).ToArray();
    }

    private static void ApplyVersionInformation(EntryVersionInformation fileVersion, FileVersion agentVersion)
    {
        agentVersion.Version = fileVersion.Version;
        // Deleted is tested first because it is an exact match; any other state than the standard
        // (clear) one is rejected with an exception, which fails the whole listing.
        if (fileVersion.State == EntryState.Deleted)
            agentVersion.Type = FileVersionType.Deleted;
        else if (fileVersion.State == EntryState.Standard)
            agentVersion.Type = FileVersionType.Standard;
        else
            throw new ArgumentOutOfRangeException($"Unknown value {fileVersion.State}");
    }

    /// <summary>
    /// Creates the version record and copies its number and type. It then fills fork lengths for
    /// deleted versions only.
    /// </summary>
    private static FileVersionDetails CreateFileVersionDetails(IFileSystem9 fileSystem, EntryPath serverPath, EntryVersionInformation fileVersion)
    {
        var agentVersion = new FileVersionDetails();
        ApplyVersionInformation(fileVersion, agentVersion);
        // Only deleted versions get fork sizes; clear versions keep their default lengths.
        if (fileVersion.State == EntryState.Deleted)
        {
            var forksInformation = ImmutableArray<EntryForkInformation>.Empty;
            try
            {
                // A security or sharing violation while reading forks leaves the empty array in
                // place. In that case Length sums to 0, IsLengthEstimated is false and
                // MainForkLength stays unset.
                forksInformation = ImmutableCollectionsMarshal.AsImmutableArray(fileSystem.GetForks(serverPath, fileVersion.Version).ToArray());
            }
            catch (FileSystem9SecurityException)
            {
                // don't care
            }
            catch (FileSystem9SharingViolationException)
            {
                // don't care
            }

            // The unnamed data fork is taken as the clear main data; only if none exists does any
            // other data fork (no type) count, and then IsMainForkClear stays false.
            var mainFork = forksInformation.FirstOrDefault(fi => fi.IsMainData());
            if (mainFork != null)
                agentVersion.IsMainForkClear = true;
            else
                mainFork = forksInformation.FirstOrDefault(fi => fi.Type == null);
            if (mainFork != null)
            {
                agentVersion.MainForkLength = (long?)mainFork.Length;
                agentVersion.IsMainForkLengthEstimated = mainFork.IsLengthEstimated;
            }
            // The sum skips null lengths: forks of 100 and 20 bytes give 120. The total is marked
            // estimated if any single fork is estimated.
            agentVersion.Length = forksInformation.Sum(fi => (long?)fi.Length);
            agentVersion.IsLengthEstimated = forksInformation.Any(fi => fi.IsLengthEstimated);
        }
        return agentVersion;
    }

    /// <inheritdoc />
    void IAgentCoreApi9.AddFavorite(EntryPath serverPath)
    {
        // Changes the shared agent configuration directly; no per-user lookup is made, unlike the
        // credential setters.
        GetAgentConfiguration().Favorites.Add(serverPath);
    }

    /// <inheritdoc />
    void IAgentCoreApi9.RemoveFavorite(EntryPath serverPath)
    {
        GetAgentConfiguration().Favorites.Remove(serverPath);
    }

    /// <inheritdoc />
    void IAgentCoreApi9.AddLocalReplicationTarget(EntryPath serverPath)
    {
        GetAgentConfiguration().LocalReplicationTargets.Add(serverPath);
    }

    /// <inheritdoc />
    void IAgentCoreApi9.RemoveLocalReplicationTarget(EntryPath serverPath)
    {
        GetAgentConfiguration().LocalReplicationTargets.Remove(serverPath);
    }

    /// <inheritdoc />
    InSecret<SerializableNetworkCredential>? IAgentCoreApi9.GetCredential(EntryPath serverPath)
    {
        // A missing credential is an error, not a null result. The password credential found for
        // the path is converted to NetworkCredential and re-encrypted for the account public key
        // before it is returned.
        var credential = GetAgentConfiguration().GetCredentialsSet().GetCredential(serverPath, null) ??
                         throw new KeyNotFoundException($"No credentials found for server path '{serverPath}'.");
        var passwordCredential = ((ICredentialsSet)credential).GetPasswordCredential(serverPath);
        var networkCredential = (NetworkCredential)passwordCredential;
        return new InSecret<SerializableNetworkCredential>(
            new SerializableNetworkCredential(networkCredential.UserName, networkCredential.Password, networkCredential.Domain, null),
            GetAgentConfiguration().AccountPublicKey);
    }

    /// <inheritdoc />
    void IAgentCoreApi9.SetCredential(EntryPath serverPath, InSecret<SerializableNetworkCredential>? data, string? userName)
    {
        // Null data deletes the path's entry. Otherwise the credential is decrypted with
        // SessionCertificate, protected by the account configuration and stored with its expiry,
        // replacing any entry already held for the path.
        var accountConfiguration = GetAgentConfigurationFor(userName);
        if (data == null)
        {
            accountConfiguration.Security.Remove(serverPath);
        }
        else
        {
            var netCredential = data.GetData(SessionCertificate);
            accountConfiguration.Security[serverPath] = new(serverPath, accountConfiguration.Protect(netCredential))
            {
                ExpiresOn = netCredential.Expiry,
            };
        }
    }

    /// <inheritdoc />
    void IAgentCoreApi9.DeleteCredential(EntryPath serverPath, string? userName)
    {
        GetAgentConfigurationFor(userName).Security.Remove(serverPath);
    }

    /// <inheritdoc />
    void IAgentCoreApi9.RemoveNode(EntryPath serverPath)
    {
        GetAgentConfiguration().Remove(serverPath);
    }
    
    /// <summary>
    /// Thin public forwarder to ListComponentFiles.
    /// </summary>
    public EntryPath[] GetComponentFiles(EntryPath serverPath) => ListComponentFiles(serverPath);

    /// <summary>
    /// Builds one record per defined selection set and indexes it by ID; duplicate IDs would make
    /// ToDictionary throw. The empty-ID set is flagged used before AddUsedSelectionSets walks the
    /// tree from the root node.
    /// </summary>
    ImmutableArray<UsedSelectionSet> IAgentCoreApi9.GetSelectionSets()
    {
        var usedSelectionSets = GetAgentConfiguration().SelectionSets.Values.Select(ToUsedSelectionSet).List();
        var ussDictionary = usedSelectionSets.ToDictionary(uss => uss.ID);
        // Runs after the list and index are built but before the usage walk, so the walk sees the
        // migrated configuration.
        MigrateSqlConfiguration();
        // mark "empty" selection set as always used
        if (ussDictionary.TryGetValue("", out var defaultSelectionSet))
            defaultSelectionSet.IsUsed = true;

        AddUsedSelectionSets(GetAgentConfiguration().GetRootNode(), ussDictionary);
        return ImmutableCollectionsMarshal.AsImmutableArray(usedSelectionSets.ToArray());
    }

    private UsedSelectionSet ToUsedSelectionSet(ConfigurationSelectionSetDefinition p) => new()
    {
        ID = p.ID,
        Color = p.Color?.ToHexString(true),
        Label = p.Label,
        Options = BuildSelectionSetOptions(p),
        ContainsRctEntry = HasRctEntry(p.ID),
    };
    
    /// <summary>
    /// A set contains an RCT entry when any of its selection entries that does not include
    /// subordinates points at a node whose UseRct is true. A null UseRct counts as false.
    /// </summary>
    private bool HasRctEntry(string selection) =>
        GetAgentConfiguration().Selection.Where(csn => csn.SelectionSetName == selection && !csn.IncludeSubordinates).Any(selectionPath =>
        {
            // The null-forgiving operator assumes every selection path resolves to a node in the
            // tree.
            var selectionNode = GetAgentConfiguration().GetRootNode().GetSubNodeDictionary().GetNode(selectionPath)!;
            var options = selectionNode.GetFileOptions();
            return options.UseRct ?? false;
        });
}
