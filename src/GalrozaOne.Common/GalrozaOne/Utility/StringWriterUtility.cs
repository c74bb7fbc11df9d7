/*
 * Runs a caller's action against a fresh StringWriter and returns all the text it wrote.
 */
using System;
using System.IO;

namespace GalrozaOne.Utility;

public static class StringWriterUtility
{
    public static string WriteString(Action<StringWriter> writer)
    {
        using var sw = new StringWriter();
        writer(sw);
        return sw.ToString();
    }
}
