/*
 * Registers French text, keyed "fr", for the CoreEvent9 log event members, one AddDescription call
 * per member, all inside a single private static method. Most calls pass only the language key and
 * a short lower-case French phrase with no final period. Members whose names end in "Open" also
 * pass a second pair of strings: a slash-separated key and a French title. Crash is the one member
 * registered twice, with nulls for that pair and an explicit Log9EventDescriptionKind, so it gets
 * a Default text and a Verbose text. The method has no access modifier, so only code inside
 * CoreEvent9, in any part of the partial class, can call it.
 */
namespace GalrozaOne.Core.Log
{
    using GalrozaOne.Log;

    public static partial class CoreEvent9
    {
        /// <summary>
        /// The method takes no arguments and returns nothing; its body is a flat list of calls that
        /// do not read each other's results. To add French text for a new event, add one more line
        /// here. Every line repeats the literal "fr" as its first argument, so a typo in that
        /// literal changes the key for that single registration only. The braces inside the strings
        /// are plain text, not C# interpolation, because none of the literals has a $ prefix.
        /// </summary>
        static void RegisterFrenchDescriptions()
        {
            // Start events get short noun phrases rather than sentences. The parent reads
            // "transfer", and the backup subtree narrows it to manual, scheduled or continuous
            // backup. The restore subtree adds the agent or the console in parentheses after
            // "restauration", so parent and child stay recognisably related when both are shown.
            TransferAssessmentStart.AddDescription("fr", "transfert");
            TransferAssessmentStartBackup.AddDescription("fr", "sauvegarde");
            TransferAssessmentStartBackupManual.AddDescription("fr", "sauvegarde manuelle");
            TransferAssessmentStartBackupScheduled.AddDescription("fr", "sauvegarde planifiée");
            TransferAssessmentStartBackupContinuous.AddDescription("fr", "sauvegarde continue");
            TransferAssessmentStartRestore.AddDescription("fr", "restauration");
            TransferAssessmentStartRestoreAgent.AddDescription("fr", "restauration (agent)");
            TransferAssessmentStartRestoreConsole.AddDescription("fr", "restauration (console)");
            // SmartRestoreCheck reuses the parent's generic "transfert" text word for word, so a
            // French reader sees the same label for both members.
            TransferAssessmentStartSmartRestoreCheck.AddDescription("fr", "transfert");
            // The synchronization subtree builds every child from the parent phrase "réplication
            // serveur à serveur" by inserting a qualifier. The unlocked one-way child stacks two
            // qualifiers ("unidirectionnelle déverrouillée"), and the two-way child uses
            // "bidirectionnelle".
            TransferAssessmentStartSynchronization.AddDescription("fr", "réplication serveur à serveur");
            TransferAssessmentStartSynchronizationOneWayUnlocked.AddDescription("fr", "réplication unidirectionnelle déverrouillée serveur à serveur");
            TransferAssessmentStartSynchronizationOneWay.AddDescription("fr", "réplication unidirectionnelle serveur à serveur");
            TransferAssessmentStartSynchronizationTwoWay.AddDescription("fr", "réplication bidirectionnelle serveur à serveur");
            // The account-check start texts differ only in their parenthesised suffix: plain, with
            // versions ("avec les versions") or with nodes ("nœuds"). Quota and purge get full
            // descriptive phrases: measuring all space used by the account, and deleting versions
            // outside the retention period.
            TransferAssessmentStartCheck.AddDescription("fr", "vérification du compte");
            TransferAssessmentStartCheckVersions.AddDescription("fr", "vérification du compte (avec les versions)");
            TransferAssessmentStartCheckNodes.AddDescription("fr", "vérification du compte (nœuds)");
            TransferAssessmentStartQuota.AddDescription("fr", "mesure complète de l’espace utilisé par le compte");
            TransferAssessmentStartPurge.AddDescription("fr", "suppression des versions hors période de rétention");
            // The legacy end subtree reuses, word for word, most of the texts given to the backup
            // end subtree further down: finished, user-interrupted, schedule timeout, locked,
            // connection, disabled, other transfer, no selection, no end and other lock. Keep the
            // two in step when a wording changes, or the same outcome will read differently
            // depending on which member was logged.
            TransferAssessmentLegacyEnd.AddDescription("fr", "fin de transfert");
            TransferAssessmentLegacyEndFinished.AddDescription("fr", "transfert terminé");
            TransferAssessmentLegacyEndUserInterrupted.AddDescription("fr", "le transfert a été interrompu à la demande de l’utilisateur");
            TransferAssessmentLegacyEndScheduleTimeOut.AddDescription("fr", "le transfert a été arrêté en raison d’un dépassement de la durée allouée");
            // The Failure node carries the same "fin de transfert" text as its parent rather than
            // a failure-specific phrase. The backup, restore and synchronization end subtrees
            // follow the same pattern, so the specific reason only appears in the deeper children.
            TransferAssessmentLegacyEndFailure.AddDescription("fr", "fin de transfert");
            // Lock failures form a parent and two children. The children add the reason the
            // account was locked, maintenance or awaiting integration, after the parent sentence
            // "le compte était verrouillé".
            TransferAssessmentLegacyEndFailureLocked.AddDescription("fr", "le compte était verrouillé");
            TransferAssessmentLegacyEndFailureLockedMaintenance.AddDescription("fr", "le compte était verrouillé pour maintenance");
            TransferAssessmentLegacyEndFailureLockedIntegration.AddDescription("fr", "le compte était verrouillé en attente d’intégration");
            // Script failures nest one level deeper here than in the newer end subtrees: Script,
            // then a Backup or Restore node, then Start, End or FileError leaves. Each leaf states
            // which user script phase failed, at the start or end of the operation, or in the
            // file-error handler during backup.
            TransferAssessmentLegacyEndFailureScript.AddDescription("fr", "erreur sur script utilisateur");
            TransferAssessmentLegacyEndFailureScriptBackup.AddDescription("fr", "erreur sur script utilisateur de sauvegarde");
            TransferAssessmentLegacyEndFailureScriptBackupStart.AddDescription("fr", "erreur sur script utilisateur de début de sauvegarde");
            TransferAssessmentLegacyEndFailureScriptBackupEnd.AddDescription("fr", "erreur sur script utilisateur de fin de sauvegarde");
            TransferAssessmentLegacyEndFailureScriptBackupFileError.AddDescription("fr", "erreur sur script utilisateur de d'erreur fichier durant la sauvegarde");
            TransferAssessmentLegacyEndFailureScriptRestore.AddDescription("fr", "erreur sur script utilisateur de sauvegarde");
            TransferAssessmentLegacyEndFailureScriptRestoreStart.AddDescription("fr", "erreur sur script utilisateur de début de restauration");
            TransferAssessmentLegacyEndFailureScriptRestoreEnd.AddDescription("fr", "erreur sur script utilisateur de fin de restauration");
            // Connection failures split into server and local replication target. The local text
            // names the local replication target, the same wording the newer end subtrees use for
            // their ConnectionLocal members.
            TransferAssessmentLegacyEndFailureConnection.AddDescription("fr", "erreur de connexion");
            TransferAssessmentLegacyEndFailureConnectionServer.AddDescription("fr", "erreur de connexion au serveur");
            TransferAssessmentLegacyEndFailureConnectionLocal.AddDescription("fr", "erreur de connexion à la cible de réplication locale");
            // The remaining legacy outcomes are whole sentences: the account is disabled, another
            // transfer is running, no file was selected, no end information, and another operation
            // requested access to the account.
            TransferAssessmentLegacyEndFailureDisabled.AddDescription("fr", "le compte est désactivé");
            TransferAssessmentLegacyEndFailureOtherBackup.AddDescription("fr", "un autre transfert est en cours");
            TransferAssessmentLegacyEndNoSelection.AddDescription("fr", "aucun fichier n’a été sélectionné pour l’opération");
            TransferAssessmentLegacyEndNoEnd.AddDescription("fr", "aucune information de fin");
            TransferAssessmentLegacyEndOtherLock.AddDescription("fr", "une autre opération a demandé l’accès au compte");
            // All four metrics members register the identical text "envoi des statistiques"
            // (sending statistics), so in French the backup, synchronization and purge variants
            // cannot be told apart from the parent by their text alone.
            TransferAssessmentMetrics.AddDescription("fr", "envoi des statistiques");
            TransferAssessmentMetricsBackup.AddDescription("fr", "envoi des statistiques");
            TransferAssessmentMetricsSynchronization.AddDescription("fr", "envoi des statistiques");
            TransferAssessmentMetricsPurge.AddDescription("fr", "envoi des statistiques");
            // "jeu(x)" covers singular and plural in one string, so the text reads correctly
            // whatever the count, without a separate plural form.
            TransferAssessmentSelectionSetsInvolved.AddDescription("fr", "jeu(x) de sélection");
            TransferAssessmentSelectionSetsProcessed.AddDescription("fr", "jeu de sélection en cours");
            TransferAssessmentEncryptionKey.AddDescription("fr", "écriture de la clé de chiffrement du journal");
            // Target texts mix bare labels (online, server, local volume, local path) with
            // complete sentences for the failure cases: no local target given, local replication
            // volume not found, access denied.
            TransferAssessmentTargetOnline.AddDescription("fr", "en ligne");
            TransferAssessmentTargetOnlineServer.AddDescription("fr", "serveur");
            TransferAssessmentTargetLocalVolume.AddDescription("fr", "volume local");
            TransferAssessmentTargetLocalPath.AddDescription("fr", "chemin local");
            TransferAssessmentTargetNoLocal.AddDescription("fr", "pas de cible locale spécifiée");
            TransferAssessmentTargetDiskFirstBackup.AddDescription("fr", "première sauvegarde sur disque");
            TransferAssessmentTargetDiskRestore.AddDescription("fr", "restauration depuis disque");
            TransferAssessmentTargetVolumeNotFound.AddDescription("fr", "le volume cible pour la réplication locale n’a pas été trouvé");
            TransferAssessmentTargetAccessDenied.AddDescription("fr", "l’accès à la cible de sauvegarde a été refusé");
            TransferAssessmentTargetNotFound.AddDescription("fr", "la cible de sauvegarde «\u00a0{}\u00a0» n’a pas été trouvée");
            // Cache reset texts start from a parent "(re)création" that covers both first creation
            // and rebuilding. The children name the trigger: new cache, invalidation, identifier
            // change or corruption. Active means the existing local cache is being used.
            TransferAssessmentDirectoryCacheReset.AddDescription("fr", "(re)création du cache local");
            TransferAssessmentDirectoryCacheResetNew.AddDescription("fr", "création du cache local");
            TransferAssessmentDirectoryCacheResetCleared.AddDescription("fr", "recréation du cache local après invalidation");
            TransferAssessmentDirectoryCacheResetChanged.AddDescription("fr", "recréation du cache local après changement d’identifiant");
            TransferAssessmentDirectoryCacheResetCorrupted.AddDescription("fr", "recréation du cache local après corruption");
            TransferAssessmentDirectoryCacheActive.AddDescription("fr", "utilisation du cache local");
            // Snapshot content gets a neutral label, "information de cliché instantané"; "cliché
            // instantané" is the same term the agent-crash texts below use in parentheses.
            TransferAssessmentSnapshotContentRaw.AddDescription("fr", "information de cliché instantané");
            // The generic End parent and the EndBackup node both read "fin de transfert"; the
            // outcome is only spelled out in the children that follow.
            TransferAssessmentEnd.AddDescription("fr", "fin de transfert");
            TransferAssessmentEndBackup.AddDescription("fr", "fin de transfert");
            TransferAssessmentEndBackupFinished.AddDescription("fr", "transfert terminé");
            TransferAssessmentEndBackupUserInterrupted.AddDescription("fr", "le transfert a été interrompu à la demande de l’utilisateur");
            TransferAssessmentEndBackupScheduleTimeOut.AddDescription("fr", "le transfert a été arrêté en raison d’un dépassement de la durée allouée");
            TransferAssessmentEndBackupFailure.AddDescription("fr", "fin de transfert");
            TransferAssessmentEndBackupFailureLocked.AddDescription("fr", "le compte était verrouillé");
            TransferAssessmentEndBackupFailureLockedMaintenance.AddDescription("fr", "le compte était verrouillé pour maintenance");
            TransferAssessmentEndBackupFailureLockedIntegration.AddDescription("fr", "le compte était verrouillé en attente d’intégration");
            TransferAssessmentEndBackupFailureScript.AddDescription("fr", "erreur sur script utilisateur");
            TransferAssessmentEndBackupFailureScriptStart.AddDescription("fr", "erreur sur script utilisateur de début de sauvegarde");
            TransferAssessmentEndBackupFailureScriptEnd.AddDescription("fr", "erreur sur script utilisateur de fin de sauvegarde");
            TransferAssessmentEndBackupFailureScriptFileError.AddDescription("fr", "erreur sur script utilisateur d’erreur fichier durant la sauvegarde");
            TransferAssessmentEndBackupFailureConnection.AddDescription("fr", "erreur de connexion");
            TransferAssessmentEndBackupFailureConnectionServer.AddDescription("fr", "erreur de connexion au serveur");
            TransferAssessmentEndBackupFailureConnectionLocal.AddDescription("fr", "erreur de connexion à la cible de réplication locale");
            TransferAssessmentEndBackupFailureDisabled.AddDescription("fr", "le compte est désactivé");
            TransferAssessmentEndBackupFailureOtherBackup.AddDescription("fr", "un autre transfert est en cours");
            // Among the end subtrees, only the backup one registers agent-crash texts. Each crash
            // child keeps the base sentence "the backup agent stopped working" and adds where it
            // happened: during backup, then in parentheses snapshot or item processing.
            TransferAssessmentEndBackupFailureAgentCrash.AddDescription("fr", "l’agent de sauvegarde a cessé de fonctionner");
            TransferAssessmentEndBackupFailureAgentCrashBackup.AddDescription("fr", "l’agent de sauvegarde a cessé de fonctionner durant la sauvegarde");
            TransferAssessmentEndBackupFailureAgentCrashBackupSnapshot.AddDescription("fr", "l’agent de sauvegarde a cessé de fonctionner durant la sauvegarde (cliché instantané)");
            TransferAssessmentEndBackupFailureAgentCrashBackupProcess.AddDescription("fr", "l’agent de sauvegarde a cessé de fonctionner durant la sauvegarde (traitement des éléments)");
            // This text is the same string as TransferAssessmentSecurityError further down, so
            // editing one without the other makes the two security messages diverge.
            TransferAssessmentEndBackupFailureSecurity.AddDescription("fr", "une erreur de sécurité a provoqué l'échec de la sauvegarde");
            TransferAssessmentEndBackupNoSelection.AddDescription("fr", "aucun fichier n’a été sélectionné pour l’opération");
            TransferAssessmentEndBackupNoEnd.AddDescription("fr", "aucune information de fin");
            TransferAssessmentEndBackupOtherLock.AddDescription("fr", "une autre opération a demandé l’accès au compte");
            // Cycle-finished is registered only under the backup end subtree, as "cycle de
            // transfert terminé", next to the plain "transfert terminé" used by Finished.
            TransferAssessmentEndBackupCycleFinished.AddDescription("fr", "cycle de transfert terminé");
            // The restore end subtree copies the backup end texts for the shared outcomes. Its
            // script failures name the restore phase ("début/fin de restauration"), and it has no
            // file-error script leaf.
            TransferAssessmentEndRestore.AddDescription("fr", "fin de transfert");
            TransferAssessmentEndRestoreFinished.AddDescription("fr", "transfert terminé");
            TransferAssessmentEndRestoreUserInterrupted.AddDescription("fr", "le transfert a été interrompu à la demande de l’utilisateur");
            TransferAssessmentEndRestoreScheduleTimeOut.AddDescription("fr", "le transfert a été arrêté en raison d’un dépassement de la durée allouée");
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
            // The synchronization end subtree covers finished, interrupted, timeout, lock,
            // connection, disabled, other-transfer and other-lock outcomes, all with the shared
            // wording used above. It registers no script-failure members.
            TransferAssessmentEndSynchronization.AddDescription("fr", "fin de transfert");
            TransferAssessmentEndSynchronizationFinished.AddDescription("fr", "transfert terminé");
            TransferAssessmentEndSynchronizationUserInterrupted.AddDescription("fr", "le transfert a été interrompu à la demande de l’utilisateur");
            TransferAssessmentEndSynchronizationScheduleTimeOut.AddDescription("fr", "le transfert a été arrêté en raison d’un dépassement de la durée allouée");
            TransferAssessmentEndSynchronizationFailure.AddDescription("fr", "fin de transfert");
            TransferAssessmentEndSynchronizationFailureLocked.AddDescription("fr", "le compte était verrouillé");
            TransferAssessmentEndSynchronizationFailureLockedMaintenance.AddDescription("fr", "le compte était verrouillé pour maintenance");
            TransferAssessmentEndSynchronizationFailureLockedIntegration.AddDescription("fr", "le compte était verrouillé en attente d’intégration");
            TransferAssessmentEndSynchronizationFailureConnection.AddDescription("fr", "erreur de connexion");
            TransferAssessmentEndSynchronizationFailureConnectionServer.AddDescription("fr", "erreur de connexion au serveur");
            TransferAssessmentEndSynchronizationFailureConnectionLocal.AddDescription("fr", "erreur de connexion à la cible de réplication locale");
            TransferAssessmentEndSynchronizationFailureDisabled.AddDescription("fr", "le compte est désactivé");
            TransferAssessmentEndSynchronizationFailureOtherBackup.AddDescription("fr", "un autre transfert est en cours");
            TransferAssessmentEndSynchronizationOtherLock.AddDescription("fr", "une autre opération a demandé l’accès au compte");
            TransferAssessmentEndCheck.AddDescription("fr", "");
            TransferAssessmentEndQuota.AddDescription("fr", "");
            TransferAssessmentEndPurge.AddDescription("fr", "");
            // Schedule timeout here is informational: the text says planning has ended and the
            // analysis continues, unlike the end-subtree timeouts, which say the transfer was
            // stopped. The parallel-context text reports a processing context that did not finish
            // correctly.
            TransferAssessmentBackupScheduleTimeout.AddDescription("fr", "fin de planification, l’analyse continue");
            TransferAssessmentEventParallelContextEnd.AddDescription("fr", "le contexte de traitement parallèle ne s’est pas terminé correctement");
            // The configuration parse message uses two named tokens, {target-type} and {literal},
            // rather than the anonymous {}. No-break spaces sit before the colon and the slash and
            // inside the guillemets, so the punctuation cannot start a new line on its own.
            TransferAssessmentConfigurationErrorParse.AddDescription("fr", "erreur de configuration\u00a0/ stratégie\u00a0: {target-type} n’a pas pu analyser «\u00a0{literal}\u00a0»");
            // Free space is shown with two named tokens, available over total ("sur" means "out
            // of"), after a no-break space and a colon. The token names must stay exactly as
            // written for the placeholders to keep their identity.
            TransferAssessmentDriveSpace.AddDescription("fr", "espace disponible\u00a0: {available-space} sur {total-space}");
            TransferAssessmentSecurityError.AddDescription("fr", "une erreur de sécurité a provoqué l'échec de la sauvegarde");
            // The script texts label the script itself: backup start, file error and backup end.
            // They do not describe a failure, unlike the ScriptStart and ScriptEnd failure members
            // registered above.
            TransferAssessmentScriptStart.AddDescription("fr", "script de début sauvegarde");
            TransferAssessmentScriptFileError.AddDescription("fr", "script d'erreur de fichier");
            TransferAssessmentScriptEnd.AddDescription("fr", "script de fin de sauvegarde");
            // Per-entry results start with "fichier à jour" (file up to date). The blocks that
            // follow read: not transferred or not archived because of timeout, user cancellation
            // or error, then the processed ("transféré", "archivé") counterparts.
            TransferEntryNotProcessedUpToDate.AddDescription("fr", "fichier à jour");
            // Timeout, Interrupted and Error blocks share one layout. A bare reason line is
            // followed by six subjects (VirtualDirectory, New, Changed, ReCreated, Corrupted,
            // Associated), each with base, Closed, Component and Open members. Closed repeats the
            // base text, Component adds ", composant" inside the parentheses, and Open adds ", à
            // chaud". For example, ...NewComponent becomes "non transféré : dépassement de durée
            // allouée (nouveau fichier/dossier, composant)".
            TransferEntryNotProcessedTimeoutTransferred.AddDescription("fr", "non transféré\u00a0: dépassement de durée allouée");
            TransferEntryNotProcessedTimeoutTransferredVirtualDirectory.AddDescription("fr", "non transféré\u00a0: dépassement de durée allouée (nouveau dossier)");
            TransferEntryNotProcessedTimeoutTransferredVirtualDirectoryClosed.AddDescription("fr", "non transféré\u00a0: dépassement de durée allouée (nouveau dossier)");
            TransferEntryNotProcessedTimeoutTransferredVirtualDirectoryComponent.AddDescription("fr", "non transféré\u00a0: dépassement de durée allouée (nouveau dossier, composant)");
            // Every member in these blocks whose name ends in "Open" passes the same two extra
            // strings: the slash-separated key "backup/faq/hotbackup" and the French title
            // "Avertissements sur la sauvegarde à chaud". A new Open variant added here should
            // pass the identical pair to match its siblings.
            TransferEntryNotProcessedTimeoutTransferredVirtualDirectoryOpen.AddDescription("fr", "non transféré\u00a0: dépassement de durée allouée (nouveau dossier, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");
            TransferEntryNotProcessedTimeoutTransferredNew.AddDescription("fr", "non transféré\u00a0: dépassement de durée allouée (nouveau fichier/dossier)");
            TransferEntryNotProcessedTimeoutTransferredNewClosed.AddDescription("fr", "non transféré\u00a0: dépassement de durée allouée (nouveau fichier/dossier)");
            TransferEntryNotProcessedTimeoutTransferredNewComponent.AddDescription("fr", "non transféré\u00a0: dépassement de durée allouée (nouveau fichier/dossier, composant)");
            TransferEntryNotProcessedTimeoutTransferredNewOpen.AddDescription("fr", "non transféré\u00a0: dépassement de durée allouée (nouveau fichier/dossier, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");
            TransferEntryNotProcessedTimeoutTransferredChanged.AddDescription("fr", "non transféré\u00a0: dépassement de durée allouée (fichier/dossier modifié)");
            TransferEntryNotProcessedTimeoutTransferredChangedClosed.AddDescription("fr", "non transféré\u00a0: dépassement de durée allouée (fichier/dossier modifié)");
            TransferEntryNotProcessedTimeoutTransferredChangedComponent.AddDescription("fr", "non transféré\u00a0: dépassement de durée allouée (fichier/dossier modifié, composant)");
            TransferEntryNotProcessedTimeoutTransferredChangedOpen.AddDescription("fr", "non transféré\u00a0: dépassement de durée allouée (fichier/dossier modifié, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");
            TransferEntryNotProcessedTimeoutTransferredReCreated.AddDescription("fr", "non transféré\u00a0: dépassement de durée allouée (fichier/dossier rajouté)");
            TransferEntryNotProcessedTimeoutTransferredReCreatedClosed.AddDescription("fr", "non transféré\u00a0: dépassement de durée allouée (fichier/dossier rajouté)");
            TransferEntryNotProcessedTimeoutTransferredReCreatedComponent.AddDescription("fr", "non transféré\u00a0: dépassement de durée allouée (fichier/dossier rajouté, composant)");
            TransferEntryNotProcessedTimeoutTransferredReCreatedOpen.AddDescription("fr", "non transféré\u00a0: dépassement de durée allouée (fichier/dossier rajouté, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");
            TransferEntryNotProcessedTimeoutTransferredCorrupted.AddDescription("fr", "non transféré\u00a0: dépassement de durée allouée (la version du fichier/dossier précédente était corrompue)");
            TransferEntryNotProcessedTimeoutTransferredCorruptedClosed.AddDescription("fr", "non transféré\u00a0: dépassement de durée allouée (la version du fichier/dossier précédente était corrompue)");
            TransferEntryNotProcessedTimeoutTransferredCorruptedComponent.AddDescription("fr", "non transféré\u00a0: dépassement de durée allouée (la version du fichier/dossier précédente était corrompue, composant)");
            TransferEntryNotProcessedTimeoutTransferredCorruptedOpen.AddDescription("fr", "non transféré\u00a0: dépassement de durée allouée (la version du fichier/dossier précédente était corrompue, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");
            TransferEntryNotProcessedTimeoutTransferredAssociated.AddDescription("fr", "non transféré\u00a0: dépassement de durée allouée (associé)");
            TransferEntryNotProcessedTimeoutTransferredAssociatedClosed.AddDescription("fr", "non transféré\u00a0: dépassement de durée allouée (associé)");
            TransferEntryNotProcessedTimeoutTransferredAssociatedComponent.AddDescription("fr", "non transféré\u00a0: dépassement de durée allouée (associé, composant)");
            TransferEntryNotProcessedTimeoutTransferredAssociatedOpen.AddDescription("fr", "non transféré\u00a0: dépassement de durée allouée (associé, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");
            TransferEntryNotProcessedTimeoutArchived.AddDescription("fr", "non archivé\u00a0: dépassement de durée allouée");
            TransferEntryNotProcessedTimeoutArchivedDeleted.AddDescription("fr", "non archivé\u00a0: dépassement de durée allouée (fichier\u00a0/ dossier supprimé)");
            TransferEntryNotProcessedTimeoutArchivedOutOfSelection.AddDescription("fr", "non archivé\u00a0: dépassement de durée allouée (fichier\u00a0/ dossier désélectionnné)");
            TransferEntryNotProcessedTimeoutArchivedFilteredOut.AddDescription("fr", "non archivé\u00a0: dépassement de durée allouée (fichier\u00a0/ dossier exclus par filtre)");
            // The interrupted block repeats the timeout block member for member. It swaps the
            // reason "dépassement de durée allouée" for "annulé par l’utilisateur" and keeps every
            // parenthesised subject and the Open extra pair unchanged.
            TransferEntryNotProcessedInterruptedTransferred.AddDescription("fr", "non transféré\u00a0: annulé par l’utilisateur");
            TransferEntryNotProcessedInterruptedTransferredVirtualDirectory.AddDescription("fr", "non transféré\u00a0: annulé par l’utilisateur (nouveau dossier)");
            TransferEntryNotProcessedInterruptedTransferredVirtualDirectoryClosed.AddDescription("fr", "non transféré\u00a0: annulé par l’utilisateur (nouveau dossier)");
            TransferEntryNotProcessedInterruptedTransferredVirtualDirectoryComponent.AddDescription("fr", "non transféré\u00a0: annulé par l’utilisateur (nouveau dossier, composant)");
            TransferEntryNotProcessedInterruptedTransferredVirtualDirectoryOpen.AddDescription("fr", "non transféré\u00a0: annulé par l’utilisateur (nouveau dossier, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");
            TransferEntryNotProcessedInterruptedTransferredNew.AddDescription("fr", "non transféré\u00a0: annulé par l’utilisateur (nouveau fichier/dossier)");
            TransferEntryNotProcessedInterruptedTransferredNewClosed.AddDescription("fr", "non transféré\u00a0: annulé par l’utilisateur (nouveau fichier/dossier)");
            TransferEntryNotProcessedInterruptedTransferredNewComponent.AddDescription("fr", "non transféré\u00a0: annulé par l’utilisateur (nouveau fichier/dossier, composant)");
            TransferEntryNotProcessedInterruptedTransferredNewOpen.AddDescription("fr", "non transféré\u00a0: annulé par l’utilisateur (nouveau fichier/dossier, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");
            TransferEntryNotProcessedInterruptedTransferredChanged.AddDescription("fr", "non transféré\u00a0: annulé par l’utilisateur (fichier/dossier modifié)");
            TransferEntryNotProcessedInterruptedTransferredChangedClosed.AddDescription("fr", "non transféré\u00a0: annulé par l’utilisateur (fichier/dossier modifié)");
            TransferEntryNotProcessedInterruptedTransferredChangedComponent.AddDescription("fr", "non transféré\u00a0: annulé par l’utilisateur (fichier/dossier modifié, composant)");
            TransferEntryNotProcessedInterruptedTransferredChangedOpen.AddDescription("fr", "non transféré\u00a0: annulé par l’utilisateur (fichier/dossier modifié, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");
            TransferEntryNotProcessedInterruptedTransferredReCreated.AddDescription("fr", "non transféré\u00a0: annulé par l’utilisateur (fichier/dossier rajouté)");
            TransferEntryNotProcessedInterruptedTransferredReCreatedClosed.AddDescription("fr", "non transféré\u00a0: annulé par l’utilisateur (fichier/dossier rajouté)");
            TransferEntryNotProcessedInterruptedTransferredReCreatedComponent.AddDescription("fr", "non transféré\u00a0: annulé par l’utilisateur (fichier/dossier rajouté, composant)");
            TransferEntryNotProcessedInterruptedTransferredReCreatedOpen.AddDescription("fr", "non transféré\u00a0: annulé par l’utilisateur (fichier/dossier rajouté, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");
            TransferEntryNotProcessedInterruptedTransferredCorrupted.AddDescription("fr", "non transféré\u00a0: annulé par l’utilisateur (la version du fichier/dossier précédente était corrompue)");
            TransferEntryNotProcessedInterruptedTransferredCorruptedClosed.AddDescription("fr", "non transféré\u00a0: annulé par l’utilisateur (la version du fichier/dossier précédente était corrompue)");
            TransferEntryNotProcessedInterruptedTransferredCorruptedComponent.AddDescription("fr", "non transféré\u00a0: annulé par l’utilisateur (la version du fichier/dossier précédente était corrompue, composant)");
            TransferEntryNotProcessedInterruptedTransferredCorruptedOpen.AddDescription("fr", "non transféré\u00a0: annulé par l’utilisateur (la version du fichier/dossier précédente était corrompue, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");
            TransferEntryNotProcessedInterruptedTransferredAssociated.AddDescription("fr", "non transféré\u00a0: annulé par l’utilisateur (associé)");
            TransferEntryNotProcessedInterruptedTransferredAssociatedClosed.AddDescription("fr", "non transféré\u00a0: annulé par l’utilisateur (associé)");
            TransferEntryNotProcessedInterruptedTransferredAssociatedComponent.AddDescription("fr", "non transféré\u00a0: annulé par l’utilisateur (associé, composant)");
            TransferEntryNotProcessedInterruptedTransferredAssociatedOpen.AddDescription("fr", "non transféré\u00a0: annulé par l’utilisateur (associé, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");
            TransferEntryNotProcessedInterruptedArchived.AddDescription("fr", "non archivé\u00a0: annulé par l’utilisateur");
            TransferEntryNotProcessedInterruptedArchivedDeleted.AddDescription("fr", "non archivé\u00a0: annulé par l’utilisateur (fichier\u00a0/ dossier supprimé)");
            TransferEntryNotProcessedInterruptedArchivedOutOfSelection.AddDescription("fr", "non archivé\u00a0: annulé par l’utilisateur (fichier\u00a0/ dossier désélectionnné)");
            TransferEntryNotProcessedInterruptedArchivedFilteredOut.AddDescription("fr", "non archivé\u00a0: annulé par l’utilisateur (fichier\u00a0/ dossier exclus par filtre)");
            TransferEntryNotProcessedErrorTransferred.AddDescription("fr", "non transféré\u00a0: \u200Derreur\u200D");
            TransferEntryNotProcessedErrorTransferredVirtualDirectory.AddDescription("fr", "non transféré\u00a0: \u200Derreur\u200D (nouveau dossier)");
            TransferEntryNotProcessedErrorTransferredVirtualDirectoryClosed.AddDescription("fr", "non transféré\u00a0: \u200Derreur\u200D (nouveau dossier)");
            TransferEntryNotProcessedErrorTransferredVirtualDirectoryComponent.AddDescription("fr", "non transféré\u00a0: \u200Derreur\u200D (nouveau dossier, composant)");
            TransferEntryNotProcessedErrorTransferredVirtualDirectoryOpen.AddDescription("fr", "non transféré\u00a0: \u200Derreur\u200D (nouveau dossier, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");
            TransferEntryNotProcessedErrorTransferredNew.AddDescription("fr", "non transféré\u00a0: \u200Derreur\u200D (nouveau fichier/dossier)");
            TransferEntryNotProcessedErrorTransferredNewClosed.AddDescription("fr", "non transféré\u00a0: \u200Derreur\u200D (nouveau fichier/dossier)");
            TransferEntryNotProcessedErrorTransferredNewComponent.AddDescription("fr", "non transféré\u00a0: \u200Derreur\u200D (nouveau fichier/dossier, composant)");
            TransferEntryNotProcessedErrorTransferredNewOpen.AddDescription("fr", "non transféré\u00a0: \u200Derreur\u200D (nouveau fichier/dossier, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");
            TransferEntryNotProcessedErrorTransferredChanged.AddDescription("fr", "non transféré\u00a0: \u200Derreur\u200D (fichier/dossier modifié)");
            TransferEntryNotProcessedErrorTransferredChangedClosed.AddDescription("fr", "non transféré\u00a0: \u200Derreur\u200D (fichier/dossier modifié)");
            TransferEntryNotProcessedErrorTransferredChangedComponent.AddDescription("fr", "non transféré\u00a0: \u200Derreur\u200D (fichier/dossier modifié, composant)");
            TransferEntryNotProcessedErrorTransferredChangedOpen.AddDescription("fr", "non transféré\u00a0: \u200Derreur\u200D (fichier/dossier modifié, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");
            TransferEntryNotProcessedErrorTransferredReCreated.AddDescription("fr", "non transféré\u00a0: \u200Derreur\u200D (fichier/dossier rajouté)");
            TransferEntryNotProcessedErrorTransferredReCreatedClosed.AddDescription("fr", "non transféré\u00a0: \u200Derreur\u200D (fichier/dossier rajouté)");
            TransferEntryNotProcessedErrorTransferredReCreatedComponent.AddDescription("fr", "non transféré\u00a0: \u200Derreur\u200D (fichier/dossier rajouté, composant)");
            TransferEntryNotProcessedErrorTransferredReCreatedOpen.AddDescription("fr", "non transféré\u00a0: \u200Derreur\u200D (fichier/dossier rajouté, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");
            TransferEntryNotProcessedErrorTransferredCorrupted.AddDescription("fr", "non transféré\u00a0: \u200Derreur\u200D (la version du fichier/dossier précédente était corrompue)");
            TransferEntryNotProcessedErrorTransferredCorruptedClosed.AddDescription("fr", "non transféré\u00a0: \u200Derreur\u200D (la version du fichier/dossier précédente était corrompue)");
            TransferEntryNotProcessedErrorTransferredCorruptedComponent.AddDescription("fr", "non transféré\u00a0: \u200Derreur\u200D (la version du fichier/dossier précédente était corrompue, composant)");
            TransferEntryNotProcessedErrorTransferredCorruptedOpen.AddDescription("fr", "non transféré\u00a0: \u200Derreur\u200D (la version du fichier/dossier précédente était corrompue, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");
            TransferEntryNotProcessedErrorTransferredAssociated.AddDescription("fr", "non transféré\u00a0: \u200Derreur\u200D (associé)");
            TransferEntryNotProcessedErrorTransferredAssociatedClosed.AddDescription("fr", "non transféré\u00a0: \u200Derreur\u200D (associé)");
            TransferEntryNotProcessedErrorTransferredAssociatedComponent.AddDescription("fr", "non transféré\u00a0: \u200Derreur\u200D (associé, composant)");
            TransferEntryNotProcessedErrorTransferredAssociatedOpen.AddDescription("fr", "non transféré\u00a0: \u200Derreur\u200D (associé, à chaud)", "backup/faq/hotbackup", "Avertissements sur la sauvegarde à chaud");
            // NoHotbackup sits between the error-transferred and error-archived groups. Its full
            // sentence says the entry cannot be transferred while open, with no "non transféré"
            // prefix.
            TransferEntryNotProcessedErrorNoHotbackup.AddDescription("fr", "ne peut pas être transféré ouvert");
            TransferEntryNotProcessedErrorArchived.AddDescription("fr", "non archivé\u00a0: \u200Derreur\u200D");
            TransferEntryNotProcessedErrorArchivedDeleted.AddDescription("fr", "non archivé\u00a0: \u200Derreur\u200D (fichier\u00a0/ dossier supprimé)");
            TransferEntryNotProcessedErrorArchivedOutOfSelection.AddDescription("fr", "non archivé\u00a0: \u200Derreur\u200D (fichier\u00a0/ dossier désélectionnné)");
            TransferEntryNotProcessedErrorArchivedFilteredOut.AddDescription("fr", "non archivé\u00a0: \u200Derreur\u200D (fichier\u00a0/ dossier exclus par filtre)");
            // Parse failures have a parent, "unable to read the directory", and two children:
            // insufficient rights, and a generic one whose whole text is the joiner-wrapped
            // "erreur" used throughout the error block.
            TransferEntryNotProcessedErrorParse.AddDescription("fr", "impossible de lire le répertoire");
            TransferEntryNotProcessedErrorParseRights.AddDescription("fr", "droits insuffisants");
            TransferEntryNotProcessedErrorParseGeneric.AddDescription("fr", "\u200Derreur\u200D");
            // The remaining not-processed reasons are standalone phrases: too big, no version at
            // the requested date, not found (vanished between scan and processing, selected but
            // absent, or not a valid path), directory not empty, local replication only, and path
            // too long.
            TransferEntryNotProcessedTooBig.AddDescription("fr", "fichier trop gros");
            TransferEntryNotProcessedNoVersion.AddDescription("fr", "pas de version à la date demandée");
            TransferEntryNotProcessedNotFound.AddDescription("fr", "non trouvé");
            TransferEntryNotProcessedNotFoundVanished.AddDescription("fr", "l’entrée a disparu entre l’analyse et le traitement");
            TransferEntryNotProcessedNotFoundSelected.AddDescription("fr", "l’entrée fait partie de la sélection mais n’a pas été trouvée");
            TransferEntryNotProcessedNotFoundInvalid.AddDescription("fr", "l’entrée définie n'est pas un chemin valide");
            TransferEntryNotProcessedNotEmpty.AddDescription("fr", "répertoire non vide");
            TransferEntryNotProcessedLocalOnly.AddDescription("fr", "transférable uniquement en réplication locale");
            TransferEntryNotProcessedPathTooLong.AddDescription("fr", "le chemin est trop long, impossible de le traiter");
            // Processed transfers use the same six subjects and the same base, Closed, Component
            // and Open shape as the not-processed blocks, with "transféré" as the prefix. Closed,
            // Component and Open each gain All and Partial children. All repeats its parent's
            // text; Partial appends " fork principal uniquement" after the closing parenthesis.
            TransferEntryProcessedTransferred.AddDescription("fr", "transféré");
            TransferEntryProcessedTransferredVirtualDirectory.AddDescription("fr", "transféré (nouveau dossier)");
            TransferEntryProcessedTransferredVirtualDirectoryClosed.AddDescription("fr", "transféré (nouveau dossier)");
            TransferEntryProcessedTransferredVirtualDirectoryClosedAll.AddDescription("fr", "transféré (nouveau dossier)");
            // For example, TransferEntryProcessedTransferredVirtualDirectoryClosedPartial takes
            // "transféré (nouveau dossier)" from Closed and appends the suffix, giving "transféré
            // (nouveau dossier) fork principal uniquement". ClosedAll keeps "transféré (nouveau
            // dossier)" unchanged.
            TransferEntryProcessedTransferredVirtualDirectoryClosedPartial.AddDescription("fr", "transféré (nouveau dossier) fork principal uniquement");
            TransferEntryProcessedTransferredVirtualDirectoryComponent.AddDescription("fr", "transféré (nouveau dossier, composant)");
            TransferEntryProcessedTransferredVirtualDirectoryComponentAll.AddDescription("fr", "transféré (nouveau dossier, composant)");
            TransferEntryProcessedTransferredVirtualDirectoryComponentPartial.AddDescription("fr", "transféré (nouveau dossier, composant) fork principal uniquement");
            // The Open member passes the "backup/faq/hotbackup" key and title, but its OpenAll and
            // OpenPartial children use the short call form. This holds for all six subjects in the
            // processed block.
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
            TransferEntryProcessedArchived.AddDescription("fr", "archivé");
            TransferEntryProcessedArchivedDeleted.AddDescription("fr", "archivé (fichier\u00a0/ dossier supprimé)");
            TransferEntryProcessedArchivedOutOfSelection.AddDescription("fr", "archivé (fichier\u00a0/ dossier désélectionnné)");
            TransferEntryProcessedArchivedFilteredOut.AddDescription("fr", "archivé (fichier\u00a0/ dossier exclus par filtre)");
            // Post-processing and retention texts report, respectively, that the archive attribute
            // could not be cleared and that assigning the retention strategy failed.
            TransferEntryPostProcessNoArchive.AddDescription("fr", "impossible d’effacer l’attribut d’archive");
            TransferEntryRetentionError.AddDescription("fr", "erreur lors de l’assignation de la stratégie de rétention");
            // Quota texts separate the allowed space from the used space. Used space is then
            // broken down as measured by the server, added by a backup, or adjusted by a purge.
            QuotaAllowed.AddDescription("fr", "espace de stockage alloué");
            QuotaMeasured.AddDescription("fr", "espace de stockage utilisé");
            QuotaMeasuredFull.AddDescription("fr", "espace de stockage utilisé mesuré par le serveur");
            QuotaMeasuredBackup.AddDescription("fr", "espace de stockage utilisé ajouté par la sauvegarde");
            QuotaMeasuredPurge.AddDescription("fr", "espace de stockage utilisé ajusté par la purge");
            // AgentLocal carries the same text as its parent, "modification de la configuration de
            // l’agent". Only the server child adds "(sur serveur)", so the local and generic cases
            // read the same in French.
            AdministrationConfigurationAgent.AddDescription("fr", "modification de la configuration de l’agent");
            AdministrationConfigurationAgentLocal.AddDescription("fr", "modification de la configuration de l’agent");
            AdministrationConfigurationAgentServer.AddDescription("fr", "modification de la configuration de l’agent (sur serveur)");
            AdministrationStrategyDefinition.AddDescription("fr", "modification de stratégie");
            // Account texts put the anonymous {} token where the account goes. SetCommonName uses
            // both a named {name} token and {}, in that order in the French sentence. DeleteLater
            // and Deleted contain no token at all.
            AdministrationAccountCreated.AddDescription("fr", "compte {} créé");
            AdministrationAccountDisabled.AddDescription("fr", "compte {} désactivé");
            AdministrationAccountEnabled.AddDescription("fr", "compte {} réactivé");
            AdministrationAccountSetSupervisor.AddDescription("fr", "compte {} défini comme superviseur");
            AdministrationAccountSetBackup.AddDescription("fr", "compte {} défini comme compte de sauvegarde");
            AdministrationAccountSetCommonName.AddDescription("fr", "définition du nom {name} pour le compte {}");
            AdministrationAccountDeleteLater.AddDescription("fr", "compte planifié pour suppression");
            AdministrationAccountDeleted.AddDescription("fr", "compte supprimé");
            // The agent update text uses the named {previous-version} for the old version and the
            // anonymous {} for the new one, reading "from {previous-version} to {}".
            SetupUpdate.AddDescription("fr", "mise à jour de l’agent de la version {previous-version} à {}");
            // Crash is the only member registered twice and the only call that passes the kind
            // explicitly. It supplies nulls for the two strings that Open variants fill, then
            // Default here and Verbose on the next call. The Verbose text extends the Default one
            // with a no-break space, a colon and a {dump} token, so both must keep the same
            // leading wording.
            Crash.AddDescription("fr", "erreur interne sur {}", null, null, Log9EventDescriptionKind.Default);
            Crash.AddDescription("fr", "erreur interne sur {}\u00a0: {dump}", null, null, Log9EventDescriptionKind.Verbose);
            // The two supervision members get plain labels for server response delay and server
            // availability, with no tokens.
            ServerSupervisionPrilanixPing.AddDescription("fr", "délai de réponse serveur");
            ServerSupervisionPrilanixAvailability.AddDescription("fr", "disponibilité serveur");
            // The server start text, the last registration, names the server through the anonymous
            // {} token, reading "démarrage du serveur {}".
            ServerServiceStart.AddDescription("fr", "démarrage du serveur {}");
        }
    }
}
