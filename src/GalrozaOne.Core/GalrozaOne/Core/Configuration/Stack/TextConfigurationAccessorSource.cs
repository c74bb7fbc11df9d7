using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using GalrozaOne.Events;
using GalrozaOne.Serialization;
using GalrozaOne.Transactions;
using GalrozaOne.Utility;
using KeyValueFormatter = GalrozaOne.Serialization.KeyValueFormatter;

namespace GalrozaOne.Core.Configuration.Stack
{
    /// <summary>
    /// Configuration taken from configuration source
    /// </summary>
    /// <seealso cref="IConfigurationSource" />
    public abstract class TextConfigurationAccessorSource : IConfigurationSource, IConfigurationReader, IConfigurationWriter, IEnumerable<KeyValuePair<string, ImmutableArray<string>?>>
    {
        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public abstract string ID { get; }
        /// <summary>
        /// The synchronize root
        /// </summary>
        private readonly object syncRoot = new object();
        /// <summary>
        /// The entries, in the order in which they are written
        /// </summary>
        private List<Entry> entries;
        /// <summary>
        /// The entries, by key (null value excepted)
        /// </summary>
        private IDictionary<string, Entry> keyEntries;
        /// <summary>
        /// Initializes a new instance of the <see cref="TextConfigurationAccessorSource"/> class.
        /// </summary>
        protected TextConfigurationAccessorSource()
        {
            Readers = new SingleItemList<IConfigurationReader>(this);
        }

        /// <summary>
        /// The key/value formatter
        /// </summary>
        private static readonly KeyValueFormatter KeyValueFormatter = new KeyValueFormatter();

        /// <summary>
        /// Opens for read.
        /// </summary>
        /// <returns></returns>
        protected abstract TextReader OpenRead();

        /// <summary>
        /// Writes the entries to the underlying storage.
        /// </summary>
        protected abstract void Write();

        /// <summary>
        /// Gets the entries for read.
        /// </summary>
        /// <returns></returns>
        private IDictionary<string, Entry> KeyEntries()
        {
            // Loading is lazy: the first read after construction, Clear or Reload parses the
            // source again.
            if (keyEntries == null)
                Load();
            return keyEntries;
        }

        /// <summary>
        /// The available readers
        /// </summary>
        public IEnumerable<IConfigurationReader> Readers { get; }
        /// <summary>
        /// Gets the writer.
        /// </summary>
        /// <value>The writer.</value>
        public IConfigurationWriter Writer => this;
        /// <summary>
        /// Occurs when [external change].
        /// </summary>
        public event EventHandler ExternalChange;
        /// <summary>
        /// Gets a value indicating whether this instance is inherited.
        /// </summary>
        public bool IsInherited => false;
        /// <summary>
        /// Reloads this instance.
        /// </summary>
        public virtual void Reload()
        {
            Clear();
        }

        /// <summary>
        /// Called when [external change].
        /// </summary>
        protected void OnExternalChange()
        {
            ExternalChange.Raise(this);
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        protected void Clear()
        {
            // Only the key lookup is reset; the ordered list is replaced at the next load.
            lock (syncRoot)
                keyEntries = null;
        }

        /// <summary>
        /// Gets the pending values for this source in the specified transaction.
        /// </summary>
        /// <param name="transaction">The transaction.</param>
        /// <returns></returns>
        private (IDictionary<(string key, bool anonymous), ImmutableArray<string>?> TransactionalKeyValues, string ObjId) GetTransactionData(Aggregate transaction)
        {
            // The transaction slot is keyed by type and ID, so two sources with the same type and
            // ID share their pending changes.
            var objId = GetType().FullName + ID;
            if (transaction == null)
                return (null, objId);
            return ((IDictionary<(string key, bool anonymous), ImmutableArray<string>?>)transaction[objId], objId);
        }

        /// <summary>
        /// Tries the get.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public bool TryGet(string key, out ImmutableArray<string>? value)
        {
            lock (syncRoot)
            {
                var aggregateValues = GetTransactionData(Aggregate.Current).TransactionalKeyValues;
                // Pending transaction values take precedence over stored ones, so code inside the
                // transaction sees its own writes. Anonymous entries are skipped because they are
                // never looked up by key.
                if (aggregateValues != null && aggregateValues.TryGetValue((key, false), out var aggregateValue))
                {
                    value = aggregateValue;
                    return true;
                }
                if (!KeyEntries().TryGetValue(key, out var entry))
                {
                    value = default;
                    return false;
                }
                // A key that exists in storage may still give a null value, and that still counts
                // as found.
                value = entry.GetValue();
                return true;
            }
        }

        /// <summary>
        /// Sets the specified value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void Set(string key, IEnumerable<string> value)
        {
            Write(key, value, false);
        }

        /// <summary>
        /// Sets the specified value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void Set(string key, string value)
        {
            Write(key, new SingleItemList<string>(value), false);
        }

        /// <summary>
        /// Appends the specified literal.
        /// Appended literal is a single literal with no equal sign;
        /// it is not erased when subsequent calls are made.
        /// </summary>
        /// <param name="literal">The literal.</param>
        public void Append(string literal)
        {
            // A new GUID per call keeps each appended literal under its own transaction key, so
            // several appends in one transaction do not overwrite each other.
            Write(Guid.NewGuid().ToString(), new SingleItemList<string>(literal), true);
        }

        /// <summary>
        /// Writes the specified key
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <param name="anonymous">if set to <c>true</c> [anonymous] for instance, an empty key.</param>
        private void Write(string key, IEnumerable<string> value, bool anonymous)
        {
            lock (syncRoot)
            {
                var transaction = Aggregate.Current;
                if (transaction != null)
                {
                    var (transactionalKeyValues, objId) = GetTransactionData(transaction);
                    if (transactionalKeyValues == null)
                    {
                        // The pending dictionary is stored on the transaction under a key built
                        // from the type name and ID, so each source has its own set of pending
                        // changes within one transaction.
                        transaction[objId] = transactionalKeyValues = new Dictionary<(string key, bool anonymous), ImmutableArray<string>?>();
                        // The commit callback is registered only once, when the dictionary is
                        // created; later writes only add to that same dictionary.
                        transaction.RegisterCommit(() => WriteTransaction(transactionalKeyValues));
                    }
                    // Inside a transaction the last write to a key wins and nothing reaches
                    // storage until commit.
                    transactionalKeyValues[(key, anonymous)] = value?.ToImmutableArray();
                    return;
                }
                // Outside a transaction the change is applied at once and storage is written only
                // when something actually changed.
                if (UpdateKey(key, value?.ToImmutableArray(), anonymous))
                    Save();
            }
        }

        private void WriteTransaction(IDictionary<(string key, bool anonymous), ImmutableArray<string>?> transactionalKeyValues)
        {
            lock (syncRoot)
            {
                var modified = false;
                // Every pending change is applied before one single save, so a commit writes storage
                // at most once.
                foreach (var keyValue in transactionalKeyValues)
                    modified |= UpdateKey(keyValue.Key.key, keyValue.Value, keyValue.Key.anonymous);
                if (modified)
                    Save();
            }
        }

        /// <summary>
        /// Updates the key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <param name="anonymous">if set to <c>true</c> [anonymous].</param>
        /// <returns></returns>
        private bool UpdateKey(string key, ImmutableArray<string>? value, bool anonymous)
        {
            // An anonymous write never updates an existing entry, even if a generated key were to
            // collide, so a line added by Append is always written as a new line.
            if (KeyEntries().TryGetValue(key, out var entry) && !anonymous)
            {
                // existing entry, update it
                if (entry.GetValue().SafeSequenceEqual<string>(value))
                    return false;
                entry.SetValue(value);
                return true;
            }
            if (anonymous)
            {
                // always write
                var newEntry = new Entry(key, value, value, entries.Count);
                entries.Add(newEntry);
                return true;
            }
            // A null value for an unknown key changes nothing, so clearing an absent key never
            // writes.
            if (value != null)
            {
                // new entry
                var newEntry = new Entry(key, value, null, entries.Count);
                // Calling KeyEntries() may load the source first, which also fills the ordered
                // list used on the next line.
                KeyEntries()[key] = newEntry;
                entries.Add(newEntry);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Loads the entries.
        /// </summary>
        protected void Load()
        {
            // The reader is disposed once parsing ends, and both collections are replaced together
            // under the lock.
            lock (syncRoot)
                using (var textReader = OpenRead())
                    (keyEntries, entries) = ParseEntries(textReader);
        }

        /// <summary>
        /// Writes the entries under lock.
        /// </summary>
        private void Save()
        {
            lock (syncRoot)
                Write();
        }

        /// <summary>
        /// Parses the entries.
        /// </summary>
        /// <param name="textReader">The text reader.</param>
        /// <returns></returns>
        private static (IDictionary<string, Entry> KeyEntries, List<Entry> Entries) ParseEntries(TextReader textReader)
        {
            Entry entry;
            // Keys are matched without regard to case, so "Key" and "key" land in the same entry.
            var keyEntries = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);
            var entries = new List<Entry>();
            foreach (var (strKey, strValue, strLiteral, index) in KeyValueFormatter.ReadLines(textReader))
            {
                // Each parsed line becomes an entry that keeps its own literal text, so lines are
                // written back in their original form.
                entry = new Entry(strKey, strValue.ToSingleton(), strLiteral.ToSingleton(), index);
                // Lines without a key are kept in order for writing but are never looked up by
                // key.
                if (entry.Key == null)
                    entries.Add(entry);
                else if (keyEntries.TryGetValue(entry.Key, out var existingEntry))
                {
                    // same key is stacked
                    var existingValue = existingEntry.GetValue();
                    var entryValue = entry.GetValue();
                    // A repeated key folds its value into the first entry for that key, and its
                    // own line is dropped. For example, "a: 1" then "a: 2" gives one entry with
                    // value [1, 2], written back as two lines.
                    existingEntry.SetValue(existingValue == null ? entryValue
                        : entryValue == null ? existingValue
                        : existingValue.Value.AddRange(entryValue.Value));
                }
                else
                {
                    keyEntries[entry.Key] = entry;
                    entries.Add(entry);
                }
            }
            return (keyEntries, entries);
        }

        /// <summary>
        /// Writes the specific
        /// </summary>
        /// <param name="textWriter">The text writer.</param>
        protected void Write(TextWriter textWriter)
        {
            // Entries are written in stored order. An entry with no literals, for example one
            // whose value was set to null, writes no line and so disappears from the output.
            foreach (var entry in entries)
            {
                var entryLiterals = entry.GetLiterals();
                if (entryLiterals == null)
                    continue;
                foreach (var entryLiteral in entryLiterals)
                    textWriter.WriteLine(entryLiteral);
            }
        }

        public IEnumerator<KeyValuePair<string, ImmutableArray<string>?>> GetEnumerator()
        {
            // Enumeration always reloads from the source, so values that are waiting in a
            // transaction or were changed since the last load are not included.
            lock (syncRoot)
            {
                Load();
                // Free lines without a key are left out of the enumeration.
                return entries.Where(e => e?.Key != null).Select(e => new KeyValuePair<string, ImmutableArray<string>?>(e.Key, e.GetValue())).ToList().GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Configuration Entry
        /// This entry is used for a line configuration.
        /// There might be several lines for a single key, e.g.
        /// u key:value1
        /// u key:value2
        /// </summary>
        private sealed class Entry
        {
            /// <summary>
            /// The value
            /// </summary>
            private ImmutableArray<string>? value;
            /// <summary>
            /// The key
            /// </summary>
            private readonly string key;
            /// <summary>
            /// The index
            /// </summary>
            private readonly int index;

            /// <summary>
            /// Initializes a new instance of the <see cref="Entry"/> class.
            /// </summary>
            /// <param name="key">The key.</param>
            /// <param name="value">The value.</param>
            /// <param name="literal">The literal.</param>
            /// <param name="index">The index.</param>
            public Entry(string key, IEnumerable<string> value, IEnumerable<string> literal, int index)
            {
                this.key = key;
                // The value array is wrapped without copying, so the caller must not change it
                // afterwards. When no literal text is given, the lines are generated from the key
                // and value instead.
                SetValue(ImmutableCollectionsMarshal.AsImmutableArray(value.ToArray()));
                var literalList = literal?.List();
                if (literalList == null)
                    literalList = Format(key, GetValue());
                SetLiterals(literalList);
                this.index = index;
            }

            /// <summary>
            /// Literalizes this instance.
            /// </summary>
            /// <returns></returns>
            private string ToLiteral() => string.Join(Environment.NewLine, GetLiterals());

            /// <summary>
            /// Gets the key.
            /// </summary>
            /// <value>The key.</value>
            public string Key => key;
            /// <summary>
            /// Gets the values.
            /// </summary>
            public ImmutableArray<string>? GetValue() => value;

            /// <summary>
            /// Sets the value.
            /// </summary>
            /// <param name="value">The value.</param>
            public void SetValue(ImmutableArray<string>? value)
            {
                // Setting an equal value keeps the current literal lines, so a line read from the
                // source is written back exactly as read until its value really changes.
                if (this.value.SafeSequenceEqual<string>(value))
                    return;
                this.value = value;
                // Any real change regenerates the lines: the first line carries the key and each
                // further value is written on its own continuation line, with null or empty values
                // left out.
                SetLiterals(Format(Key, value));
            }

            /// <summary>
            /// Gets the literals.
            /// </summary>
            /// <returns></returns>
            public IReadOnlyList<string> GetLiterals() => literals;

            /// <summary>
            /// Sets the literalization.
            /// </summary>
            /// <param name="literals">The literals.</param>
            private void SetLiterals(IReadOnlyList<string> literals)
            {
                this.literals = literals;
            }

            /// <summary>
            /// Gets the index.
            /// </summary>
            /// <value>The index.</value>
            public int Index => index;
            /// <summary>
            /// The literals
            /// </summary>
            private IReadOnlyList<string> literals;

            /// <summary>
            /// Formats the specified value.
            /// </summary>
            /// <param name="key">The key.</param>
            /// <param name="literals">The value.</param>
            /// <returns></returns>
            private static IReadOnlyList<string> Format(string key, IReadOnlyList<string> literals) =>
                literals?.Where(s => !s.IsNullOrEmpty()).Read().Select((s, i) => $"{(i == 0 ? key : " ")}: {s}").List();
        }
    }
}
