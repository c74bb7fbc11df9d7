using System.Runtime.Serialization;

namespace GalrozaOne.IO.FS9.Transaction;

/// <summary>
/// An operation in a transaction.
/// </summary>
[DataContract(Name = "TransactionOperation")]
public class TransactionOperation
{
    /// <summary>
    /// Set only through the constructor; instances built by the serializer leave it null, so the
    /// path getters fall back to the serialized fields.
    /// </summary>
    readonly Wrapper.WrapperEntry? entry;
    readonly EntryPath? serializableTargetPath;
    readonly EntryPath? serializableTransactionPath;
    readonly ActionType action;
    readonly DateTime time;

    /// <summary>
    /// Initializes a new instance of the <see cref="TransactionOperation"/> class.
    /// </summary>
    /// <param name="time">The time.</param>
    /// <param name="entry">The entry.</param>
    /// <param name="action">The action.</param>
    public TransactionOperation(DateTime time, Wrapper.WrapperEntry? entry, ActionType action)
    {
        // those 2 properties will be serialized
        serializableTargetPath = entry;
        // Captured eagerly so both paths survive serialization even when the live entry is not
        // kept with the operation.
        serializableTransactionPath = entry?.InnerEntryPath;
        Time = time;
        Action = action;

        // Kept for live use; TransactionPath and TargetPath prefer it over the serialized copies.
        this.entry = entry;
    }

    /// <summary>
    /// Gets the action.
    /// </summary>
    /// <value>The action.</value>
    [DataMember(Name = "Action")]
    public ActionType Action { get => action; init => action = value; }
    /// <summary>
    /// Gets the time.
    /// </summary>
    /// <value>The time.</value>
    [DataMember(Name = "Time")]
    public DateTime Time { get => time; init => time = value; }

    /// <summary>
    /// Gets target path.
    /// </summary>
    /// <value>The target path.</value>
    [DataMember(Name = "Target", EmitDefaultValue = false)]
    public EntryPath? SerializableTargetPath { get => serializableTargetPath; init => serializableTargetPath = value; }
    /// <summary>
    /// Gets source path.
    /// </summary>
    /// <value>The source path.</value>
    [DataMember(Name = "Source", EmitDefaultValue = false)]
    public EntryPath? SerializableTransactionPath { get => serializableTransactionPath; init => serializableTransactionPath = value; }

    /// <summary>
    /// Gets the transaction storage path.
    /// </summary>
    /// <value>The transaction path.</value>
    public EntryPath? TransactionPath => entry?.InnerEntryPath ?? serializableTransactionPath;

    /// <summary>
    /// Gets the target entry path. It's a detached copy,
    /// so it's different from the <see cref="EntryPath.Entry"/> property.
    /// </summary>
    public EntryPath? TargetPath => entry?.ShallowClone() ?? serializableTargetPath;

    /// <summary>
    /// Action type.
    /// </summary>
    public enum ActionType
    {
        /// <summary>
        /// Create
        /// </summary>
        Create,
        /// <summary>
        /// Create or truncate
        /// </summary>
        CreateOrTruncate,
        /// <summary>
        /// Delete
        /// </summary>
        Delete,
        /// <summary>
        /// Delete recursive
        /// </summary>
        DeleteRecursive,
        /// <summary>
        /// Commit
        /// </summary>
        Commit,
    }
}
