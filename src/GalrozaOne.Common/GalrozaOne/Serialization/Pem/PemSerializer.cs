/*
 * Reads and writes PEM-style text. Read gets lines through PemLines, which sorts each line into a
 * BEGIN marker, an END marker or a content line. PemBlocks then groups the content lines between
 * markers, and Read base64-decodes each marked group. Lines outside any marker come back one per
 * block, with a null marker and empty content. Write builds one armored block with Pem and writes
 * it in a single call. Read is lazy, so the reader is consumed, and format errors are thrown, only
 * as results are enumerated.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace GalrozaOne.Serialization.Pem;

/// <summary>
/// PEM serializer
/// </summary>
public class PemSerializer
{
    /// <summary>
    /// Default serializer.
    /// </summary>
    public static readonly PemSerializer Default = new();

    /// <summary>
    /// Reads the specified reader.
    /// </summary>
    /// <param name="reader">The reader.</param>
    /// <param name="throwException">if set to <c>true</c> [throw exception].</param>
    /// <returns></returns>
    /// <exception cref="System.FormatException">
    /// Markers do not match
    /// or
    /// Unknown line
    /// </exception>
    public IEnumerable<(string Marker, ReadOnlyMemory<byte> Content, ImmutableArray<string> Headers)> Read(TextReader reader, bool throwException = true)
    {
        foreach (var pemText in PemBlocks(reader, throwException))
        {
            var marker = pemText.Marker;
            // For a marked block the lines are joined with no separator before decoding, so "QUJD"
            // and "REVG" on two lines decode as the single string "QUJDREVG". A null marker gives
            // default, empty content, while Headers still holds the raw lines.
            yield return (marker, marker == null ? null : System.Convert.FromBase64String(string.Join("", pemText.Headers)), pemText.Headers);
        }
    }

    private static IEnumerable<(string Marker, ImmutableArray<string> Headers)> PemBlocks(TextReader reader, bool throwException)
    {
        string currentMarker = null;
        var lines = new List<string>();
        foreach (var (marker, start, header) in PemLines(reader, throwException))
        {
            if (marker != null)
            {
                if (start)
                {
                    // Lines gathered after a BEGIN that never saw its END are flushed as an
                    // unmarked block before the new block starts.
                    if (lines.Count > 0)
                    {
                        yield return (null, ImmutableCollectionsMarshal.AsImmutableArray(lines.ToArray()));
                        lines = new List<string>();
                    }
                    currentMarker = marker;
                }
                else
                {
                    // With throwException false, a mismatched END still closes the block under the
                    // marker named by its BEGIN.
                    if (marker != currentMarker & throwException)
                        throw new FormatException("Markers do not match");
                    yield return (currentMarker, ImmutableCollectionsMarshal.AsImmutableArray(lines.ToArray()));
                    lines = new List<string>();
                    currentMarker = null;
                }
            }

            if (header != null)
            {
                // Content outside any block is passed through one line per block instead of being
                // accumulated.
                if (currentMarker == null)
                    yield return (null, ImmutableCollectionsMarshal.AsImmutableArray(new[] { header }));
                else
                    lines.Add(header);
            }
        }

        // Lines of a block still open at the end of input come back unmarked.
        if (lines.Count > 0)
            yield return (null, ImmutableCollectionsMarshal.AsImmutableArray(lines.ToArray()));
    }

    private static IEnumerable<(string Marker, bool Start, string Header)> PemLines(TextReader reader, bool throwException)
    {
        while (reader.ReadLine() is { } line)
        {
            var trimmedLine = line.Trim();
            // Only the trimmed line is tested for markers, and content lines are yielded
            // untrimmed.
            if (trimmedLine.StartsWith("-----") && trimmedLine.EndsWith("-----"))
            {
                // "-----BEGIN CERTIFICATE-----" gives the label "BEGIN CERTIFICATE", and the
                // branch below then yields the marker "CERTIFICATE".
                var label = trimmedLine[5..^5];
                if (label.StartsWith("BEGIN "))
                    yield return (label["BEGIN ".Length..], Start: true, Header: null);
                else if (label.StartsWith("END "))
                    yield return (label["END ".Length..], Start: false, Header: null);
                else
                {
                    if (throwException)
                        throw new FormatException("Unknown line")
                        {
                            Data =
                            {
                                ["Line"] = line
                            }
                        };
                    // This all-null tuple is neither a marker nor content, so PemBlocks drops the
                    // line.
                    yield return (Marker: null, Start: false, Header: null);
                }
            }
            else
                yield return (Marker: null, Start: false, Header: line);
        }
    }

    /// <summary>
    /// Writes the specified writer.
    /// </summary>
    /// <param name="writer">The writer.</param>
    /// <param name="marker">The marker.</param>
    /// <param name="content">The content.</param>
    public void Write(TextWriter writer, string marker, byte[] content) => writer.Write(Pem(content, marker));

    /// <summary>
    /// Pems Content. Used by <see cref="Write"/> method.
    /// </summary>
    /// <param name="content">The bytes.</param>
    /// <param name="marker">The marker.</param>
    private static string Pem(byte[] content, string marker)
    {
        var result = new StringBuilder();
        result.AppendFormat("-----BEGIN {0}-----\n", marker);
        // InsertLineBreaks wraps the base64 every 76 characters, and AppendLine ends it with
        // Environment.NewLine, while both marker lines end with "\n".
        result.AppendLine(System.Convert.ToBase64String(content, Base64FormattingOptions.InsertLineBreaks));
        result.AppendFormat("-----END {0}-----\n", marker);
        return result.ToString();
    }
}
