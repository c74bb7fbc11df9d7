/*
 * Picks a copy task code from the source entry's state alone, ignoring the destination path,
 * events and criteria. Unselected or denied entries get archive codes, a plain standard entry gets
 * a backup transfer, and any other state gets none.
 */
using System;
using System.Collections.Generic;
using GalrozaOne.Core.Log;
using GalrozaOne.IO.FS9.Security;
using GalrozaOne.Utility;

namespace GalrozaOne.Core.Backup9.Criteria
{
	using GalrozaOne.IO.FS9;
	using GalrozaOne.Backup.Api.Objects;
	using GalrozaOne.IO.FS9.Transactions;

	public class CopyEntryTaskCriteria : IEntryTaskCriteria
	{
		#region IEntryTaskCriteria
		TaskCode IEntryTaskCriteria.GetTaskCode(EntryPath fromEntryPath, EntryVersionInformation fromEntryInformation, EntryPath toEntryPath, ICollection<EntryVersionEvent> toEvents, TaskCodeCriteria criteria)
		{
			// Checked before Denied, so an entry carrying both flags is reported as out of
			// selection.
			if (fromEntryInformation.State.HasAny(EntryState.NoMatch))
				return (TaskCode)Event9Archive.OutOfSelection;
			if (fromEntryInformation.State.HasAny(EntryState.Denied))
				return (TaskCode)Event9Archive.Denied;
			// This is an exact comparison, so Standard combined with any other flag falls through
			// to None.
			if (fromEntryInformation.State == EntryState.Standard)
				return (TaskCode)Event9Transfer.Backup;

			return TaskCode.None;
		}

		/// <summary>
		/// Keeps no state of its own, so there is nothing to clear.
		/// </summary>
		void IEntryTaskCriteria.ClearCriteria(IFileSystem9 destinationFileSystem, EntryPath toEntryPath, DateTime timestamp, TransactionSource transactionSource, IdentitySource identitySource, TransferSessionContext transferSessionContext, TaskCodeCriteria criteria)
		{
		}
		#endregion
	}
}
