/*
 * Attaches French display texts to the log event members of Event9, all inside one private method
 * that makes one call per event. Each call passes the language tag "fr" and a text to that
 * member's AddDescription. A few calls also pass a path-like string and a French title. The texts
 * follow the structure of the member names: a child event usually repeats its parent's wording and
 * adds a qualifier in parentheses or a trailing phrase. Because sibling events often share the
 * same text, a wording change normally has to be repeated on each twin to keep them alike.
 */
using GalrozaOne.Annotations;
using GalrozaOne.Log;

namespace GalrozaOne.Core.Log;

[EventPart]
public static partial class Event9
{
    /// <summary>
    /// Private and static with no parameters, so it can only be called from code inside Event9,
    /// which the partial modifier lets span several declarations. It is a flat run of calls with no
    /// branching, loops or return value. No call's result is read, so if AddDescription throws, the
    /// exception stops all the calls after it and their events get no French text from this method.
    /// </summary>
    static void RegisterFrenchDescriptions()
    {
        // Start events come first: the base transfer start, then its operation kinds. Every call
        // in this method passes "fr" as its first argument, and no other language tag appears
        // here.
        TransferAssessmentStart.AddDescription("fr", "transfert");

        // Backup start texts build on the parent word "sauvegarde" (backup). The manual, scheduled
        // ("planifiée") and continuous variants add an adjective in the feminine to agree with
        // "sauvegarde", so any new variant should agree the same way.
        TransferAssessmentStartBackup.AddDescription("fr", "sauvegarde");

        TransferAssessmentStartBackupManual.AddDescription("fr", "sauvegarde manuelle");

        TransferAssessmentStartBackupScheduled.AddDescription("fr", "sauvegarde planifiée");

        TransferAssessmentStartBackupContinuous.AddDescription("fr", "sauvegarde continue");

        // Restore start texts add the origin in parentheses. For example, the Agent member gives
        // "restauration (agent)" and the Console member gives "restauration (console)".
        TransferAssessmentStartRestore.AddDescription("fr", "restauration");

        TransferAssessmentStartRestoreAgent.AddDescription("fr", "restauration (agent)");

        TransferAssessmentStartRestoreConsole.AddDescription("fr", "restauration (console)");

        // SmartRestoreCheck reuses the plain word "transfert" of the base start event rather than
        // a restore wording, so in French it reads exactly like the generic transfer start.
        TransferAssessmentStartSmartRestoreCheck.AddDescription("fr", "transfert");

        // Every synchronization text speaks of server-to-server replication. OneWayUnlocked
        // combines the one-way wording with "déverrouillée" (unlocked), just as its member name
        // extends OneWay, although it is registered before OneWay.
        TransferAssessmentStartSynchronization.AddDescription("fr", "réplication serveur à serveur");

        TransferAssessmentStartSynchronizationOneWayUnlocked.AddDescription("fr", "réplication unidirectionnelle déverrouillée serveur à serveur");

        TransferAssessmentStartSynchronizationOneWay.AddDescription("fr", "réplication unidirectionnelle serveur à serveur");

        TransferAssessmentStartSynchronizationTwoWay.AddDescription("fr", "réplication bidirectionnelle serveur à serveur");

        // The check, quota and purge start texts name the task instead of using the word transfer.
        // They are an account check, a full measurement of the space the account uses, and the
        // deletion of versions outside the retention period.
        TransferAssessmentStartCheck.AddDescription("fr", "vérification du compte");

        TransferAssessmentStartQuota.AddDescription("fr", "mesure complète de l’espace utilisé par le compte");

        TransferAssessmentStartPurge.AddDescription("fr", "suppression des versions hors période de rétention");

        // LegacyEnd is one end tree that covers every operation. Its leaves carry the same French
        // texts as the matching leaves of the per-operation End trees further down. For example,
        // both LegacyEndFinished and EndBackupFinished give "transfert terminé".
        TransferAssessmentLegacyEnd.AddDescription("fr", "fin de transfert");

        TransferAssessmentLegacyEndFinished.AddDescription("fr", "transfert terminé");

        // The interruption and schedule-timeout texts are full sentences. One says the transfer
        // was stopped at the user's request, the other that it was stopped because the allotted
        // time ran out. The same two sentences come back under each per-operation End branch.
        TransferAssessmentLegacyEndUserInterrupted.AddDescription("fr", "le transfert a été interrompu à la demande de l’utilisateur");

        TransferAssessmentLegacyEndScheduleTimeOut.AddDescription("fr", "le transfert a été arrêté en raison d’un dépassement de la durée allouée");

        // Failure repeats the parent text "fin de transfert" and does not name a failure. The
        // actual cause appears only in its children: the locked, script, connection, disabled and
        // other-transfer texts that follow.
        TransferAssessmentLegacyEndFailure.AddDescription("fr", "fin de transfert");

        // The locked children share the stem "le compte était verrouillé" (the account was
        // locked). They differ only by a trailing reason: maintenance, or waiting for integration.
        TransferAssessmentLegacyEndFailureLocked.AddDescription("fr", "le compte était verrouillé");

        TransferAssessmentLegacyEndFailureLockedMaintenance.AddDescription("fr", "le compte était verrouillé pour maintenance");

        TransferAssessmentLegacyEndFailureLockedIntegration.AddDescription("fr", "le compte était verrouillé en attente d’intégration");

        // Script failures in this tree split first by operation (backup or restore), then by when
        // the script ran (start, end, file error). The per-operation End trees drop the operation
        // level, so EndBackupFailureScriptStart has the same text as
        // LegacyEndFailureScriptBackupStart. Restore has no file-error script in either tree.
        TransferAssessmentLegacyEndFailureScript.AddDescription("fr", "erreur sur script utilisateur");

        TransferAssessmentLegacyEndFailureScriptBackup.AddDescription("fr", "erreur sur script utilisateur de sauvegarde");

        // The backup script leaves differ only in the phrase after "utilisateur de". Start gives
        // "début de sauvegarde", End gives "fin de sauvegarde", and FileError describes a file
        // error during the backup.
        TransferAssessmentLegacyEndFailureScriptBackupStart.AddDescription("fr", "erreur sur script utilisateur de début de sauvegarde");

        TransferAssessmentLegacyEndFailureScriptBackupEnd.AddDescription("fr", "erreur sur script utilisateur de fin de sauvegarde");

        TransferAssessmentLegacyEndFailureScriptBackupFileError.AddDescription("fr", "erreur sur script utilisateur de d'erreur fichier durant la sauvegarde");

        TransferAssessmentLegacyEndFailureScriptRestore.AddDescription("fr", "erreur sur script utilisateur de restauration");

        TransferAssessmentLegacyEndFailureScriptRestoreStart.AddDescription("fr", "erreur sur script utilisateur de début de restauration");

        TransferAssessmentLegacyEndFailureScriptRestoreEnd.AddDescription("fr", "erreur sur script utilisateur de fin de restauration");

        // Connection failures tell the server apart from the local replication target. The Local
        // text names the same local replication target that the target-volume-not-found event
        // refers to further down.
        TransferAssessmentLegacyEndFailureConnection.AddDescription("fr", "erreur de connexion");

        TransferAssessmentLegacyEndFailureConnectionServer.AddDescription("fr", "erreur de connexion au serveur");

        TransferAssessmentLegacyEndFailureConnectionLocal.AddDescription("fr", "erreur de connexion à la cible de réplication locale");

        TransferAssessmentLegacyEndFailureDisabled.AddDescription("fr", "le compte est désactivé");

        // OtherBackup sits under Failure and says another transfer is in progress. OtherLock sits
        // directly under LegacyEnd and says another operation asked for the account. They are
        // separate members with different texts.
        TransferAssessmentLegacyEndFailureOtherBackup.AddDescription("fr", "un autre transfert est en cours");

        // NoSelection and NoEnd also hang directly off LegacyEnd, not off Failure. One says no
        // file was selected for the operation, the other that there is no end information.
        TransferAssessmentLegacyEndNoSelection.AddDescription("fr", "aucun fichier n’a été sélectionné pour l’opération");

        TransferAssessmentLegacyEndNoEnd.AddDescription("fr", "aucune information de fin");

        TransferAssessmentLegacyEndOtherLock.AddDescription("fr", "une autre opération a demandé l’accès au compte");

        // In the selection-set texts, "jeu(x)" covers both singular and plural for the sets
        // involved. The processed event is worded for the single set in progress.
        TransferAssessmentSelectionSetsInvolved.AddDescription("fr", "jeu(x) de sélection");

        TransferAssessmentSelectionSetsProcessed.AddDescription("fr", "jeu de sélection en cours");

        // Target texts follow. OnlineServer narrows "en ligne" down to "serveur", and the local
        // targets name a volume or a path. NoLocal says that no local target was given.
        TransferAssessmentTargetOnline.AddDescription("fr", "en ligne");

        TransferAssessmentTargetOnlineServer.AddDescription("fr", "serveur");

        TransferAssessmentTargetLocalVolume.AddDescription("fr", "volume local");

        TransferAssessmentTargetLocalPath.AddDescription("fr", "chemin local");

        TransferAssessmentTargetNoLocal.AddDescription("fr", "pas de cible locale spécifiée");

        // DiskFirstBackup and DiskRestore describe a first backup to disk and a restore from disk.
        // Neither takes a placeholder for the disk itself.
        TransferAssessmentTargetDiskFirstBackup.AddDescription("fr", "première sauvegarde sur disque");

        TransferAssessmentTargetDiskRestore.AddDescription("fr", "restauration depuis disque");

        // VolumeNotFound is the only target text written as a full sentence: the target volume for
        // local replication was not found.
        TransferAssessmentTargetVolumeNotFound.AddDescription("fr", "le volume cible pour la réplication locale n’a pas été trouvé");

        // Directory cache events. Reset is worded "(re)création", so one text covers both the
        // first creation and a rebuild of the local cache. Active says the local cache is in use.
        TransferAssessmentDirectoryCacheReset.AddDescription("fr", "(re)création du cache local");

        TransferAssessmentDirectoryCacheActive.AddDescription("fr", "utilisation du cache local");

        // SnapshotContentRaw gets a short label, snapshot information ("cliché instantané"), with
        // no brace token for the raw content.
        TransferAssessmentSnapshotContentRaw.AddDescription("fr", "information de cliché instantané");

        // The per-operation End trees start here. The base End, each operation's own end, and each
        // Failure node all reuse "fin de transfert", so in French only the leaf events tell
        // outcomes apart.
        TransferAssessmentEnd.AddDescription("fr", "fin de transfert");

        TransferAssessmentEndBackup.AddDescription("fr", "fin de transfert");

        TransferAssessmentEndBackupFinished.AddDescription("fr", "transfert terminé");

        TransferAssessmentEndBackupUserInterrupted.AddDescription("fr", "le transfert a été interrompu à la demande de l’utilisateur");

        TransferAssessmentEndBackupScheduleTimeOut.AddDescription("fr", "le transfert a été arrêté en raison d’un dépassement de la durée allouée");

        // The backup Failure node repeats "fin de transfert" like the LegacyEnd Failure node, so a
        // reader sees the cause only through the child events registered after it.
        TransferAssessmentEndBackupFailure.AddDescription("fr", "fin de transfert");

        TransferAssessmentEndBackupFailureLocked.AddDescription("fr", "le compte était verrouillé");

        TransferAssessmentEndBackupFailureLockedMaintenance.AddDescription("fr", "le compte était verrouillé pour maintenance");

        TransferAssessmentEndBackupFailureLockedIntegration.AddDescription("fr", "le compte était verrouillé en attente d’intégration");

        TransferAssessmentEndBackupFailureScript.AddDescription("fr", "erreur sur script utilisateur");

        // Backup script failures here have three moments (start, end, file error), and each text
        // ends in "de sauvegarde". The restore tree below has only start and end.
        TransferAssessmentEndBackupFailureScriptStart.AddDescription("fr", "erreur sur script utilisateur de début de sauvegarde");

        TransferAssessmentEndBackupFailureScriptEnd.AddDescription("fr", "erreur sur script utilisateur de fin de sauvegarde");

        TransferAssessmentEndBackupFailureScriptFileError.AddDescription("fr", "erreur sur script utilisateur de d'erreur fichier durant la sauvegarde");

        TransferAssessmentEndBackupFailureConnection.AddDescription("fr", "erreur de connexion");

        TransferAssessmentEndBackupFailureConnectionServer.AddDescription("fr", "erreur de connexion au serveur");

        TransferAssessmentEndBackupFailureConnectionLocal.AddDescription("fr", "erreur de connexion à la cible de réplication locale");

        // Disabled, OtherBackup, NoSelection, NoEnd and OtherLock in the backup tree repeat the
        // LegacyEnd wording word for word. OtherLock again sits outside Failure.
        TransferAssessmentEndBackupFailureDisabled.AddDescription("fr", "le compte est désactivé");

        TransferAssessmentEndBackupFailureOtherBackup.AddDescription("fr", "un autre transfert est en cours");

        TransferAssessmentEndBackupNoSelection.AddDescription("fr", "aucun fichier n’a été sélectionné pour l’opération");

        TransferAssessmentEndBackupNoEnd.AddDescription("fr", "aucune information de fin");

        TransferAssessmentEndBackupOtherLock.AddDescription("fr", "une autre opération a demandé l’accès au compte");

        // The restore end tree mirrors the backup one. Its script texts end in "de restauration",
        // and it has no file-error script member.
        TransferAssessmentEndRestore.AddDescription("fr", "fin de transfert");

        TransferAssessmentEndRestoreFinished.AddDescription("fr", "transfert terminé");

        TransferAssessmentEndRestoreUserInterrupted.AddDescription("fr", "le transfert a été interrompu à la demande de l’utilisateur");

        TransferAssessmentEndRestoreScheduleTimeOut.AddDescription("fr", "le transfert a été arrêté en raison d’un dépassement de la durée allouée");

        // The restore Failure node also reuses "fin de transfert", so among restore end texts only
        // the leaves carry a cause.
        TransferAssessmentEndRestoreFailure.AddDescription("fr", "fin de transfert");

        TransferAssessmentEndRestoreFailureLocked.AddDescription("fr", "le compte était verrouillé");

        TransferAssessmentEndRestoreFailureLockedMaintenance.AddDescription("fr", "le compte était verrouillé pour maintenance");

        TransferAssessmentEndRestoreFailureLockedIntegration.AddDescription("fr", "le compte était verrouillé en attente d’intégration");

        TransferAssessmentEndRestoreFailureScript.AddDescription("fr", "erreur sur script utilisateur");

        TransferAssessmentEndRestoreFailureScriptStart.AddDescription("fr", "erreur sur script utilisateur de début de restauration");

        TransferAssessmentEndRestoreFailureScriptEnd.AddDescription("fr", "erreur sur script utilisateur de fin de restauration");

        TransferAssessmentEndRestoreFailureConnection.AddDescription("fr", "erreur de connexion");

        TransferAssessmentEndRestoreFailureConnectionServer.AddDescription("fr", "erreur de connexion au serveur");

        TransferAssessmentEndRestoreFailureConnectionLocal.AddDescription("fr", "erreur de connexion à la cible de réplication locale");

        TransferAssessmentEndRestoreFailureDisabled.AddDescription("fr", "le compte est désactivé");

        TransferAssessmentEndRestoreFailureOtherBackup.AddDescription("fr", "un autre transfert est en cours");

        TransferAssessmentEndRestoreNoSelection.AddDescription("fr", "aucun fichier n’a été sélectionné pour l’opération");

        TransferAssessmentEndRestoreNoEnd.AddDescription("fr", "aucune information de fin");

        TransferAssessmentEndRestoreOtherLock.AddDescription("fr", "une autre opération a demandé l’accès au compte");

        // The synchronization end tree has no Script, NoSelection or NoEnd members. Its other
        // members copy the backup and restore trees text for text.
        TransferAssessmentEndSynchronization.AddDescription("fr", "fin de transfert");

        TransferAssessmentEndSynchronizationFinished.AddDescription("fr", "transfert terminé");

        TransferAssessmentEndSynchronizationUserInterrupted.AddDescription("fr", "le transfert a été interrompu à la demande de l’utilisateur");

        TransferAssessmentEndSynchronizationScheduleTimeOut.AddDescription("fr", "le transfert a été arrêté en raison d’un dépassement de la durée allouée");

        TransferAssessmentEndSynchronizationFailure.AddDescription("fr", "fin de transfert");

        // The synchronization locked and connection leaves keep the same stems and reasons as the
        // other trees, including the local replication target wording.
        TransferAssessmentEndSynchronizationFailureLocked.AddDescription("fr", "le compte était verrouillé");

        TransferAssessmentEndSynchronizationFailureLockedMaintenance.AddDescription("fr", "le compte était verrouillé pour maintenance");

        TransferAssessmentEndSynchronizationFailureLockedIntegration.AddDescription("fr", "le compte était verrouillé en attente d’intégration");

        TransferAssessmentEndSynchronizationFailureConnection.AddDescription("fr", "erreur de connexion");

        TransferAssessmentEndSynchronizationFailureConnectionServer.AddDescription("fr", "erreur de connexion au serveur");

        TransferAssessmentEndSynchronizationFailureConnectionLocal.AddDescription("fr", "erreur de connexion à la cible de réplication locale");

        TransferAssessmentEndSynchronizationFailureDisabled.AddDescription("fr", "le compte est désactivé");

        TransferAssessmentEndSynchronizationFailureOtherBackup.AddDescription("fr", "un autre transfert est en cours");

        TransferAssessmentEndSynchronizationOtherLock.AddDescription("fr", "une autre opération a demandé l’accès au compte");

        // The check, quota and purge end events pass an empty second argument, while their start
        // events above carry full texts.
        TransferAssessmentEndCheck.AddDescription("fr", "");

        TransferAssessmentEndQuota.AddDescription("fr", "");

        TransferAssessmentEndPurge.AddDescription("fr", "");

        // BackupScheduleTimeout differs from the ScheduleTimeOut end leaves. Its text says the
        // schedule has ended while the analysis continues, not that the transfer was stopped.
        TransferAssessmentBackupScheduleTimeout.AddDescription("fr", "fin de planification, l’analyse continue");

        // This text reports that the parallel processing context did not finish correctly.
        TransferAssessmentEventParallelContextEnd.AddDescription("fr", "le contexte de traitement parallèle ne s’est pas terminé correctement");

        TransferAssessmentConfigurationErrorParse.AddDescription("fr", "erreur de configuration\u00A0/ stratégie\u00A0: {target-type} n’a pas pu analyser «\u00A0{literal}\u00A0»");

        // Entry events describe a single file or folder. UpToDate is the simplest NotProcessed
        // case. Most of the rest form a grid: a reason (timeout, interruption, error), then an
        // action (transferred or archived), then, for transfers, the kind of entry and a Closed,
        // Component or Open variant.
        TransferEntryNotProcessedUpToDate.AddDescription("fr", "fichier à jour");

        // Timeout transfer texts all start with "non transféré : dépassement de durée allouée"
        // (not transferred: allotted time exceeded) and add the kind of entry in parentheses.
        // Traced through, TimeoutTransferredChangedComponent gives that stem, then "
        // (fichier/dossier modifié", then ", composant)". A Closed child repeats its parent's text
        // unchanged, Component adds ", composant" and Open adds ", à chaud".
        TransferEntryNotProcessedTimeoutTransferred.AddDescription("fr", "non transféré\u00A0: dépassement de durée allouée");

        TransferEntryNotProcessedTimeoutTransferredVirtualDirectory.AddDescription("fr", "non transféré\u00A0: dépassement de durée allouée (nouveau dossier)");

        TransferEntryNotProcessedTimeoutTransferredVirtualDirectoryClosed.AddDescription("fr", "non transféré\u00A0: dépassement de durée allouée (nouveau dossier)");

        TransferEntryNotProcessedTimeoutTransferredVirtualDirectoryComponent.AddDescription("fr", "non transféré\u00A0: dépassement de durée allouée (nouveau dossier, composant)");

        // The Open variants are the only calls with four arguments. After the text comes
        // "backup/faq/hotbackup", then the title "Avertissements sur la sauvegarde à chaud" (hot
        // backup warnings). Every member whose name ends in Open, in both the NotProcessed and the
        // Processed grids, passes this same pair.
        TransferEntryNotProcessedTimeoutTransferredVirtualDirectoryOpen.AddDescription("fr", "non transféré\u00A0: dépassement de durée allouée (nouveau dossier, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");

        // New covers either a file or a folder ("fichier/dossier"), while the VirtualDirectory
        // texts above speak only of a new folder.
        TransferEntryNotProcessedTimeoutTransferredNew.AddDescription("fr", "non transféré\u00A0: dépassement de durée allouée (nouveau fichier/dossier)");

        TransferEntryNotProcessedTimeoutTransferredNewClosed.AddDescription("fr", "non transféré\u00A0: dépassement de durée allouée (nouveau fichier/dossier)");

        TransferEntryNotProcessedTimeoutTransferredNewComponent.AddDescription("fr", "non transféré\u00A0: dépassement de durée allouée (nouveau fichier/dossier, composant)");

        TransferEntryNotProcessedTimeoutTransferredNewOpen.AddDescription("fr", "non transféré\u00A0: dépassement de durée allouée (nouveau fichier/dossier, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");

        // Changed adds "modifié" to the file/folder wording. Its Closed, Component and Open
        // children follow the same pattern as New.
        TransferEntryNotProcessedTimeoutTransferredChanged.AddDescription("fr", "non transféré\u00A0: dépassement de durée allouée (fichier/dossier modifié)");

        TransferEntryNotProcessedTimeoutTransferredChangedClosed.AddDescription("fr", "non transféré\u00A0: dépassement de durée allouée (fichier/dossier modifié)");

        TransferEntryNotProcessedTimeoutTransferredChangedComponent.AddDescription("fr", "non transféré\u00A0: dépassement de durée allouée (fichier/dossier modifié, composant)");

        TransferEntryNotProcessedTimeoutTransferredChangedOpen.AddDescription("fr", "non transféré\u00A0: dépassement de durée allouée (fichier/dossier modifié, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");

        // ReCreated is rendered "rajouté" (added again), so it stays distinct from New's "nouveau"
        // even though both describe an entry that now exists.
        TransferEntryNotProcessedTimeoutTransferredReCreated.AddDescription("fr", "non transféré\u00A0: dépassement de durée allouée (fichier/dossier rajouté)");

        TransferEntryNotProcessedTimeoutTransferredReCreatedClosed.AddDescription("fr", "non transféré\u00A0: dépassement de durée allouée (fichier/dossier rajouté)");

        TransferEntryNotProcessedTimeoutTransferredReCreatedComponent.AddDescription("fr", "non transféré\u00A0: dépassement de durée allouée (fichier/dossier rajouté, composant)");

        TransferEntryNotProcessedTimeoutTransferredReCreatedOpen.AddDescription("fr", "non transféré\u00A0: dépassement de durée allouée (fichier/dossier rajouté, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");

        // Corrupted texts explain that the previous version of the entry was corrupted. Component
        // and Open append their qualifier inside the same parentheses after a comma, which makes
        // these the longest entry texts.
        TransferEntryNotProcessedTimeoutTransferredCorrupted.AddDescription("fr", "non transféré\u00A0: dépassement de durée allouée (la version du fichier/dossier précédente était corrompue)");

        TransferEntryNotProcessedTimeoutTransferredCorruptedClosed.AddDescription("fr", "non transféré\u00A0: dépassement de durée allouée (la version du fichier/dossier précédente était corrompue)");

        TransferEntryNotProcessedTimeoutTransferredCorruptedComponent.AddDescription("fr", "non transféré\u00A0: dépassement de durée allouée (la version du fichier/dossier précédente était corrompue, composant)");

        TransferEntryNotProcessedTimeoutTransferredCorruptedOpen.AddDescription("fr", "non transféré\u00A0: dépassement de durée allouée (la version du fichier/dossier précédente était corrompue, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");

        // Associated texts carry only "associé", with no file/folder wording, but they keep the
        // same Closed, Component and Open pattern.
        TransferEntryNotProcessedTimeoutTransferredAssociated.AddDescription("fr", "non transféré\u00A0: dépassement de durée allouée (associé)");

        TransferEntryNotProcessedTimeoutTransferredAssociatedClosed.AddDescription("fr", "non transféré\u00A0: dépassement de durée allouée (associé)");

        TransferEntryNotProcessedTimeoutTransferredAssociatedComponent.AddDescription("fr", "non transféré\u00A0: dépassement de durée allouée (associé, composant)");

        TransferEntryNotProcessedTimeoutTransferredAssociatedOpen.AddDescription("fr", "non transféré\u00A0: dépassement de durée allouée (associé, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");

        // Archive texts switch the stem to "non archivé". The children give why the entry was
        // being archived: it was deleted, deselected, or excluded by a filter. There are no
        // Closed, Component or Open variants for archiving.
        TransferEntryNotProcessedTimeoutArchived.AddDescription("fr", "non archivé\u00A0: dépassement de durée allouée");

        TransferEntryNotProcessedTimeoutArchivedDeleted.AddDescription("fr", "non archivé\u00A0: dépassement de durée allouée (fichier/dossier supprimé)");

        TransferEntryNotProcessedTimeoutArchivedOutOfSelection.AddDescription("fr", "non archivé\u00A0: dépassement de durée allouée (fichier/dossier désélectionnné)");

        TransferEntryNotProcessedTimeoutArchivedFilteredOut.AddDescription("fr", "non archivé\u00A0: dépassement de durée allouée (fichier/dossier exclus par filtre)");

        // The interrupted grid repeats the timeout grid member for member, with "annulé par
        // l’utilisateur" (cancelled by the user) in place of the timeout phrase. The qualifiers in
        // parentheses are identical, so a changed qualifier in one grid has a twin in each of the
        // other two.
        TransferEntryNotProcessedInterruptedTransferred.AddDescription("fr", "non transféré\u00A0: annulé par l’utilisateur");

        TransferEntryNotProcessedInterruptedTransferredVirtualDirectory.AddDescription("fr", "non transféré\u00A0: annulé par l’utilisateur (nouveau dossier)");

        TransferEntryNotProcessedInterruptedTransferredVirtualDirectoryClosed.AddDescription("fr", "non transféré\u00A0: annulé par l’utilisateur (nouveau dossier)");

        TransferEntryNotProcessedInterruptedTransferredVirtualDirectoryComponent.AddDescription("fr", "non transféré\u00A0: annulé par l’utilisateur (nouveau dossier, composant)");

        TransferEntryNotProcessedInterruptedTransferredVirtualDirectoryOpen.AddDescription("fr", "non transféré\u00A0: annulé par l’utilisateur (nouveau dossier, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");

        TransferEntryNotProcessedInterruptedTransferredNew.AddDescription("fr", "non transféré\u00A0: annulé par l’utilisateur (nouveau fichier/dossier)");

        TransferEntryNotProcessedInterruptedTransferredNewClosed.AddDescription("fr", "non transféré\u00A0: annulé par l’utilisateur (nouveau fichier/dossier)");

        TransferEntryNotProcessedInterruptedTransferredNewComponent.AddDescription("fr", "non transféré\u00A0: annulé par l’utilisateur (nouveau fichier/dossier, composant)");

        TransferEntryNotProcessedInterruptedTransferredNewOpen.AddDescription("fr", "non transféré\u00A0: annulé par l’utilisateur (nouveau fichier/dossier, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");

        TransferEntryNotProcessedInterruptedTransferredChanged.AddDescription("fr", "non transféré\u00A0: annulé par l’utilisateur (fichier/dossier modifié)");

        TransferEntryNotProcessedInterruptedTransferredChangedClosed.AddDescription("fr", "non transféré\u00A0: annulé par l’utilisateur (fichier/dossier modifié)");

        // For example, InterruptedTransferredChangedComponent differs from its timeout twin only
        // in the reason phrase after the no-break space and colon.
        TransferEntryNotProcessedInterruptedTransferredChangedComponent.AddDescription("fr", "non transféré\u00A0: annulé par l’utilisateur (fichier/dossier modifié, composant)");

        TransferEntryNotProcessedInterruptedTransferredChangedOpen.AddDescription("fr", "non transféré\u00A0: annulé par l’utilisateur (fichier/dossier modifié, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");

        TransferEntryNotProcessedInterruptedTransferredReCreated.AddDescription("fr", "non transféré\u00A0: annulé par l’utilisateur (fichier/dossier rajouté)");

        TransferEntryNotProcessedInterruptedTransferredReCreatedClosed.AddDescription("fr", "non transféré\u00A0: annulé par l’utilisateur (fichier/dossier rajouté)");

        TransferEntryNotProcessedInterruptedTransferredReCreatedComponent.AddDescription("fr", "non transféré\u00A0: annulé par l’utilisateur (fichier/dossier rajouté, composant)");

        TransferEntryNotProcessedInterruptedTransferredReCreatedOpen.AddDescription("fr", "non transféré\u00A0: annulé par l’utilisateur (fichier/dossier rajouté, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");

        TransferEntryNotProcessedInterruptedTransferredCorrupted.AddDescription("fr", "non transféré\u00A0: annulé par l’utilisateur (la version du fichier/dossier précédente était corrompue)");

        TransferEntryNotProcessedInterruptedTransferredCorruptedClosed.AddDescription("fr", "non transféré\u00A0: annulé par l’utilisateur (la version du fichier/dossier précédente était corrompue)");

        TransferEntryNotProcessedInterruptedTransferredCorruptedComponent.AddDescription("fr", "non transféré\u00A0: annulé par l’utilisateur (la version du fichier/dossier précédente était corrompue, composant)");

        TransferEntryNotProcessedInterruptedTransferredCorruptedOpen.AddDescription("fr", "non transféré\u00A0: annulé par l’utilisateur (la version du fichier/dossier précédente était corrompue, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");

        TransferEntryNotProcessedInterruptedTransferredAssociated.AddDescription("fr", "non transféré\u00A0: annulé par l’utilisateur (associé)");

        TransferEntryNotProcessedInterruptedTransferredAssociatedClosed.AddDescription("fr", "non transféré\u00A0: annulé par l’utilisateur (associé)");

        TransferEntryNotProcessedInterruptedTransferredAssociatedComponent.AddDescription("fr", "non transféré\u00A0: annulé par l’utilisateur (associé, composant)");

        TransferEntryNotProcessedInterruptedTransferredAssociatedOpen.AddDescription("fr", "non transféré\u00A0: annulé par l’utilisateur (associé, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");

        // The interrupted archive texts mirror the timeout archive ones with the same three
        // reasons for leaving the selection.
        TransferEntryNotProcessedInterruptedArchived.AddDescription("fr", "non archivé\u00A0: annulé par l’utilisateur");

        TransferEntryNotProcessedInterruptedArchivedDeleted.AddDescription("fr", "non archivé\u00A0: annulé par l’utilisateur (fichier/dossier supprimé)");

        TransferEntryNotProcessedInterruptedArchivedOutOfSelection.AddDescription("fr", "non archivé\u00A0: annulé par l’utilisateur (fichier/dossier désélectionnné)");

        TransferEntryNotProcessedInterruptedArchivedFilteredOut.AddDescription("fr", "non archivé\u00A0: annulé par l’utilisateur (fichier/dossier exclus par filtre)");

        TransferEntryNotProcessedErrorTransferred.AddDescription("fr", "non transféré\u00A0: \u200Derreur\u200D");

        TransferEntryNotProcessedErrorTransferredVirtualDirectory.AddDescription("fr", "non transféré\u00A0: \u200Derreur\u200D (nouveau dossier)");

        TransferEntryNotProcessedErrorTransferredVirtualDirectoryClosed.AddDescription("fr", "non transféré\u00A0: \u200Derreur\u200D (nouveau dossier)");

        TransferEntryNotProcessedErrorTransferredVirtualDirectoryComponent.AddDescription("fr", "non transféré\u00A0: \u200Derreur\u200D (nouveau dossier, composant)");

        TransferEntryNotProcessedErrorTransferredVirtualDirectoryOpen.AddDescription("fr", "non transféré\u00A0: \u200Derreur\u200D (nouveau dossier, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");

        TransferEntryNotProcessedErrorTransferredNew.AddDescription("fr", "non transféré\u00A0: \u200Derreur\u200D (nouveau fichier/dossier)");

        TransferEntryNotProcessedErrorTransferredNewClosed.AddDescription("fr", "non transféré\u00A0: \u200Derreur\u200D (nouveau fichier/dossier)");

        TransferEntryNotProcessedErrorTransferredNewComponent.AddDescription("fr", "non transféré\u00A0: \u200Derreur\u200D (nouveau fichier/dossier, composant)");

        TransferEntryNotProcessedErrorTransferredNewOpen.AddDescription("fr", "non transféré\u00A0: \u200Derreur\u200D (nouveau fichier/dossier, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");

        TransferEntryNotProcessedErrorTransferredChanged.AddDescription("fr", "non transféré\u00A0: \u200Derreur\u200D (fichier/dossier modifié)");

        TransferEntryNotProcessedErrorTransferredChangedClosed.AddDescription("fr", "non transféré\u00A0: \u200Derreur\u200D (fichier/dossier modifié)");

        TransferEntryNotProcessedErrorTransferredChangedComponent.AddDescription("fr", "non transféré\u00A0: \u200Derreur\u200D (fichier/dossier modifié, composant)");

        TransferEntryNotProcessedErrorTransferredChangedOpen.AddDescription("fr", "non transféré\u00A0: \u200Derreur\u200D (fichier/dossier modifié, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");

        TransferEntryNotProcessedErrorTransferredReCreated.AddDescription("fr", "non transféré\u00A0: \u200Derreur\u200D (fichier/dossier rajouté)");

        TransferEntryNotProcessedErrorTransferredReCreatedClosed.AddDescription("fr", "non transféré\u00A0: \u200Derreur\u200D (fichier/dossier rajouté)");

        TransferEntryNotProcessedErrorTransferredReCreatedComponent.AddDescription("fr", "non transféré\u00A0: \u200Derreur\u200D (fichier/dossier rajouté, composant)");

        TransferEntryNotProcessedErrorTransferredReCreatedOpen.AddDescription("fr", "non transféré\u00A0: \u200Derreur\u200D (fichier/dossier rajouté, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");

        TransferEntryNotProcessedErrorTransferredCorrupted.AddDescription("fr", "non transféré\u00A0: \u200Derreur\u200D (la version du fichier/dossier précédente était corrompue)");

        TransferEntryNotProcessedErrorTransferredCorruptedClosed.AddDescription("fr", "non transféré\u00A0: \u200Derreur\u200D (la version du fichier/dossier précédente était corrompue)");

        TransferEntryNotProcessedErrorTransferredCorruptedComponent.AddDescription("fr", "non transféré\u00A0: \u200Derreur\u200D (la version du fichier/dossier précédente était corrompue, composant)");

        TransferEntryNotProcessedErrorTransferredCorruptedOpen.AddDescription("fr", "non transféré\u00A0: \u200Derreur\u200D (la version du fichier/dossier précédente était corrompue, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");

        TransferEntryNotProcessedErrorTransferredAssociated.AddDescription("fr", "non transféré\u00A0: \u200Derreur\u200D (associé)");

        TransferEntryNotProcessedErrorTransferredAssociatedClosed.AddDescription("fr", "non transféré\u00A0: \u200Derreur\u200D (associé)");

        TransferEntryNotProcessedErrorTransferredAssociatedComponent.AddDescription("fr", "non transféré\u00A0: \u200Derreur\u200D (associé, composant)");

        TransferEntryNotProcessedErrorTransferredAssociatedOpen.AddDescription("fr", "non transféré\u00A0: \u200Derreur\u200D (associé, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");

        // NoHotbackup stands outside the grid: the entry cannot be transferred while open. It
        // passes no hot-backup pair, unlike the Open members.
        TransferEntryNotProcessedErrorNoHotbackup.AddDescription("fr", "ne peut pas être transféré ouvert");

        // The error archive texts follow the timeout and interrupted archive pattern, with the
        // wrapped "erreur" after the colon.
        TransferEntryNotProcessedErrorArchived.AddDescription("fr", "non archivé\u00A0: \u200Derreur\u200D");

        TransferEntryNotProcessedErrorArchivedDeleted.AddDescription("fr", "non archivé\u00A0: \u200Derreur\u200D (fichier/dossier supprimé)");

        TransferEntryNotProcessedErrorArchivedOutOfSelection.AddDescription("fr", "non archivé\u00A0: \u200Derreur\u200D (fichier/dossier désélectionnné)");

        TransferEntryNotProcessedErrorArchivedFilteredOut.AddDescription("fr", "non archivé\u00A0: \u200Derreur\u200D (fichier/dossier exclus par filtre)");

        // Parse errors. The parent says the directory cannot be read. Its children cover
        // insufficient rights and a generic error whose text is only the wrapped word "erreur".
        TransferEntryNotProcessedErrorParse.AddDescription("fr", "impossible de lire le répertoire");

        TransferEntryNotProcessedErrorParseRights.AddDescription("fr", "droits insuffisants");

        TransferEntryNotProcessedErrorParseGeneric.AddDescription("fr", "\u200Derreur\u200D");

        // The remaining NotProcessed reasons are: file too big, no version at the requested date,
        // and not found. NotFound splits into an entry that vanished between analysis and
        // processing, and one that is part of the selection but was not found.
        TransferEntryNotProcessedTooBig.AddDescription("fr", "fichier trop gros");

        TransferEntryNotProcessedNoVersion.AddDescription("fr", "pas de version à la date demandée");

        TransferEntryNotProcessedNotFound.AddDescription("fr", "non trouvé");

        TransferEntryNotProcessedNotFoundVanished.AddDescription("fr", "l’entrée a disparu entre l’analyse et le traitement");

        TransferEntryNotProcessedNotFoundSelected.AddDescription("fr", "l’entrée fait partie de la sélection mais n’a pas été trouvée");

        // NotEmpty is a directory that is not empty. LocalOnly is an entry that can be transferred
        // only by local replication.
        TransferEntryNotProcessedNotEmpty.AddDescription("fr", "répertoire non vide");

        TransferEntryNotProcessedLocalOnly.AddDescription("fr", "transférable uniquement en réplication locale");

        // Processed grid. The stem is "transféré" and the kinds are the same as in the
        // NotProcessed grids, but Closed, Component and Open each gain All and Partial children.
        // All repeats its parent's text. Partial appends "fork principal uniquement" (main fork
        // only) after the closing parenthesis.
        TransferEntryProcessedTransferred.AddDescription("fr", "transféré");

        TransferEntryProcessedTransferredVirtualDirectory.AddDescription("fr", "transféré (nouveau dossier)");

        TransferEntryProcessedTransferredVirtualDirectoryClosed.AddDescription("fr", "transféré (nouveau dossier)");

        TransferEntryProcessedTransferredVirtualDirectoryClosedAll.AddDescription("fr", "transféré (nouveau dossier)");

        // Worked example: VirtualDirectoryClosedPartial gives "transféré", then " (nouveau
        // dossier)", then " fork principal uniquement". ComponentPartial first puts ", composant"
        // inside the parentheses.
        TransferEntryProcessedTransferredVirtualDirectoryClosedPartial.AddDescription("fr", "transféré (nouveau dossier) fork principal uniquement");

        TransferEntryProcessedTransferredVirtualDirectoryComponent.AddDescription("fr", "transféré (nouveau dossier, composant)");

        TransferEntryProcessedTransferredVirtualDirectoryComponentAll.AddDescription("fr", "transféré (nouveau dossier, composant)");

        TransferEntryProcessedTransferredVirtualDirectoryComponentPartial.AddDescription("fr", "transféré (nouveau dossier, composant) fork principal uniquement");

        // OpenAll and OpenPartial leave out the hot-backup path and title that their Open parent
        // passes, so only the Open level carries them.
        TransferEntryProcessedTransferredVirtualDirectoryOpen.AddDescription("fr", "transféré (nouveau dossier, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");

        TransferEntryProcessedTransferredVirtualDirectoryOpenAll.AddDescription("fr", "transféré (nouveau dossier, à chaud)");

        TransferEntryProcessedTransferredVirtualDirectoryOpenPartial.AddDescription("fr", "transféré (nouveau dossier, à chaud) fork principal uniquement");

        TransferEntryProcessedTransferredNew.AddDescription("fr", "transféré (nouveau fichier/dossier)");

        TransferEntryProcessedTransferredNewClosed.AddDescription("fr", "transféré (nouveau fichier/dossier)");

        TransferEntryProcessedTransferredNewClosedAll.AddDescription("fr", "transféré (nouveau fichier/dossier)");

        TransferEntryProcessedTransferredNewClosedPartial.AddDescription("fr", "transféré (nouveau fichier/dossier) fork principal uniquement");

        TransferEntryProcessedTransferredNewComponent.AddDescription("fr", "transféré (nouveau fichier/dossier, composant)");

        TransferEntryProcessedTransferredNewComponentAll.AddDescription("fr", "transféré (nouveau fichier/dossier, composant)");

        TransferEntryProcessedTransferredNewComponentPartial.AddDescription("fr", "transféré (nouveau fichier/dossier, composant) fork principal uniquement");

        // NewOpen passes four arguments. NewOpenPartial passes only two and gives "transféré
        // (nouveau fichier/dossier, à chaud) fork principal uniquement".
        TransferEntryProcessedTransferredNewOpen.AddDescription("fr", "transféré (nouveau fichier/dossier, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");

        TransferEntryProcessedTransferredNewOpenAll.AddDescription("fr", "transféré (nouveau fichier/dossier, à chaud)");

        TransferEntryProcessedTransferredNewOpenPartial.AddDescription("fr", "transféré (nouveau fichier/dossier, à chaud) fork principal uniquement");

        TransferEntryProcessedTransferredChanged.AddDescription("fr", "transféré (fichier/dossier modifié)");

        TransferEntryProcessedTransferredChangedClosed.AddDescription("fr", "transféré (fichier/dossier modifié)");

        TransferEntryProcessedTransferredChangedClosedAll.AddDescription("fr", "transféré (fichier/dossier modifié)");

        TransferEntryProcessedTransferredChangedClosedPartial.AddDescription("fr", "transféré (fichier/dossier modifié) fork principal uniquement");

        TransferEntryProcessedTransferredChangedComponent.AddDescription("fr", "transféré (fichier/dossier modifié, composant)");

        TransferEntryProcessedTransferredChangedComponentAll.AddDescription("fr", "transféré (fichier/dossier modifié, composant)");

        TransferEntryProcessedTransferredChangedComponentPartial.AddDescription("fr", "transféré (fichier/dossier modifié, composant) fork principal uniquement");

        TransferEntryProcessedTransferredChangedOpen.AddDescription("fr", "transféré (fichier/dossier modifié, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");

        TransferEntryProcessedTransferredChangedOpenAll.AddDescription("fr", "transféré (fichier/dossier modifié, à chaud)");

        TransferEntryProcessedTransferredChangedOpenPartial.AddDescription("fr", "transféré (fichier/dossier modifié, à chaud) fork principal uniquement");

        TransferEntryProcessedTransferredReCreated.AddDescription("fr", "transféré (fichier/dossier rajouté)");

        TransferEntryProcessedTransferredReCreatedClosed.AddDescription("fr", "transféré (fichier/dossier rajouté)");

        TransferEntryProcessedTransferredReCreatedClosedAll.AddDescription("fr", "transféré (fichier/dossier rajouté)");

        TransferEntryProcessedTransferredReCreatedClosedPartial.AddDescription("fr", "transféré (fichier/dossier rajouté) fork principal uniquement");

        TransferEntryProcessedTransferredReCreatedComponent.AddDescription("fr", "transféré (fichier/dossier rajouté, composant)");

        TransferEntryProcessedTransferredReCreatedComponentAll.AddDescription("fr", "transféré (fichier/dossier rajouté, composant)");

        TransferEntryProcessedTransferredReCreatedComponentPartial.AddDescription("fr", "transféré (fichier/dossier rajouté, composant) fork principal uniquement");

        TransferEntryProcessedTransferredReCreatedOpen.AddDescription("fr", "transféré (fichier/dossier rajouté, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");

        TransferEntryProcessedTransferredReCreatedOpenAll.AddDescription("fr", "transféré (fichier/dossier rajouté, à chaud)");

        TransferEntryProcessedTransferredReCreatedOpenPartial.AddDescription("fr", "transféré (fichier/dossier rajouté, à chaud) fork principal uniquement");

        // Corrupted processed texts keep the previous-version-corrupted wording through all six
        // All and Partial children, with the suffix outside the parentheses.
        TransferEntryProcessedTransferredCorrupted.AddDescription("fr", "transféré (la version du fichier/dossier précédente était corrompue)");

        TransferEntryProcessedTransferredCorruptedClosed.AddDescription("fr", "transféré (la version du fichier/dossier précédente était corrompue)");

        TransferEntryProcessedTransferredCorruptedClosedAll.AddDescription("fr", "transféré (la version du fichier/dossier précédente était corrompue)");

        TransferEntryProcessedTransferredCorruptedClosedPartial.AddDescription("fr", "transféré (la version du fichier/dossier précédente était corrompue) fork principal uniquement");

        TransferEntryProcessedTransferredCorruptedComponent.AddDescription("fr", "transféré (la version du fichier/dossier précédente était corrompue, composant)");

        TransferEntryProcessedTransferredCorruptedComponentAll.AddDescription("fr", "transféré (la version du fichier/dossier précédente était corrompue, composant)");

        TransferEntryProcessedTransferredCorruptedComponentPartial.AddDescription("fr", "transféré (la version du fichier/dossier précédente était corrompue, composant) fork principal uniquement");

        TransferEntryProcessedTransferredCorruptedOpen.AddDescription("fr", "transféré (la version du fichier/dossier précédente était corrompue, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");

        TransferEntryProcessedTransferredCorruptedOpenAll.AddDescription("fr", "transféré (la version du fichier/dossier précédente était corrompue, à chaud)");

        TransferEntryProcessedTransferredCorruptedOpenPartial.AddDescription("fr", "transféré (la version du fichier/dossier précédente était corrompue, à chaud) fork principal uniquement");

        // Associated processed texts follow the same All and Partial scheme with the short
        // "associé" qualifier.
        TransferEntryProcessedTransferredAssociated.AddDescription("fr", "transféré (associé)");

        TransferEntryProcessedTransferredAssociatedClosed.AddDescription("fr", "transféré (associé)");

        TransferEntryProcessedTransferredAssociatedClosedAll.AddDescription("fr", "transféré (associé)");

        TransferEntryProcessedTransferredAssociatedClosedPartial.AddDescription("fr", "transféré (associé) fork principal uniquement");

        TransferEntryProcessedTransferredAssociatedComponent.AddDescription("fr", "transféré (associé, composant)");

        TransferEntryProcessedTransferredAssociatedComponentAll.AddDescription("fr", "transféré (associé, composant)");

        TransferEntryProcessedTransferredAssociatedComponentPartial.AddDescription("fr", "transféré (associé, composant) fork principal uniquement");

        TransferEntryProcessedTransferredAssociatedOpen.AddDescription("fr", "transféré (associé, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");

        TransferEntryProcessedTransferredAssociatedOpenAll.AddDescription("fr", "transféré (associé, à chaud)");

        TransferEntryProcessedTransferredAssociatedOpenPartial.AddDescription("fr", "transféré (associé, à chaud) fork principal uniquement");

        // Processed archive texts mirror the NotProcessed archive ones with "archivé" as the stem
        // and no colon, since no reason phrase comes after it.
        TransferEntryProcessedArchived.AddDescription("fr", "archivé");

        TransferEntryProcessedArchivedDeleted.AddDescription("fr", "archivé (fichier/dossier supprimé)");

        TransferEntryProcessedArchivedOutOfSelection.AddDescription("fr", "archivé (fichier/dossier désélectionnné)");

        TransferEntryProcessedArchivedFilteredOut.AddDescription("fr", "archivé (fichier/dossier exclus par filtre)");

        // Post-processing and retention errors. One says the archive attribute could not be
        // cleared, the other that an error occurred while assigning the retention strategy.
        TransferEntryPostProcessNoArchive.AddDescription("fr", "impossible d’effacer l’attribut d’archive");

        TransferEntryRetentionError.AddDescription("fr", "erreur lors de l’assignation de la stratégie de rétention");

        // quotas

        QuotaAllowed.AddDescription("fr", "espace de stockage alloué");

        // The measured quota texts share "espace de stockage utilisé" (storage space used). The
        // children name where the figure came from: a full measurement by the server, space added
        // by a backup, or an adjustment by a purge.
        QuotaMeasured.AddDescription("fr", "espace de stockage utilisé");

        QuotaMeasuredFull.AddDescription("fr", "espace de stockage utilisé mesuré par le serveur");

        QuotaMeasuredBackup.AddDescription("fr", "espace de stockage utilisé ajouté par la sauvegarde");

        QuotaMeasuredPurge.AddDescription("fr", "espace de stockage utilisé ajusté par la purge");

        // Administration events. The base and Local configuration events share one text, and
        // Server adds "(sur serveur)" for a change made on the server.
        AdministrationConfigurationAgent.AddDescription("fr", "modification de la configuration de l’agent");

        AdministrationConfigurationAgentLocal.AddDescription("fr", "modification de la configuration de l’agent");

        AdministrationConfigurationAgentServer.AddDescription("fr", "modification de la configuration de l’agent (sur serveur)");

        // A strategy change is worded generically, with no token naming the strategy.
        AdministrationStrategyDefinition.AddDescription("fr", "modification de stratégie");

        // This text has two brace tokens. {previous-version} is named and the second is an empty
        // pair {}. The sentence reads: agent update from version {previous-version} to {}.
        SetupUpdate.AddDescription("fr", "mise à jour de l'agent de la version {previous-version} à {}");

        // Server supervision texts: server response time and server availability.
        ServerSupervisionPrilanixPing.AddDescription("fr", "délai de réponse serveur");

        ServerSupervisionPrilanixAvailability.AddDescription("fr", "disponibilité serveur");

        // Server start text with a single unnamed {} token after "démarrage du serveur" (server
        // start).
        ServerServiceStart.AddDescription("fr", "démarrage du serveur {}");
    }
}
