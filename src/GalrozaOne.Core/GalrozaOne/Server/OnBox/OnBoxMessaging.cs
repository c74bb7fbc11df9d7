/*
 * Frames OnBox messages. A V2 response is a fixed three-newline greeting followed by an
 * OnBoxServer serialized as JSON. CreateV2Response writes that layout, and ReadV2Response checks
 * the greeting before deserializing the rest, so both depend on the same greeting bytes. Client
 * messages are plain UTF-8 text with no framing.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using GalrozaOne.Core.Objects.Security;
using GalrozaOne.Security.Cryptography.Asymmetric;
using GalrozaOne.Utility;
using JetBrains.Annotations;
using GalrozaOne.Server.Objects;

namespace GalrozaOne.Server.OnBox;

/// <summary>
/// OnBox Messaging
/// </summary>
public static class OnBoxMessaging
{
    public const string ClientV2 = "OnBox";
    private static ReadOnlySpan<byte> GreetingV2 => "\n\n\n"u8;

    /// <summary>
    /// Encodes the message from client (literal, so normal string)
    /// </summary>
    public static byte[] EncodeMessage(string literalMessage)
    {
        return Encoding.UTF8.GetBytes(literalMessage);
    }

    /// <summary>
    /// Reads a regular message from messaging message
    /// </summary>
    public static OnBoxServer? ReadV2Response(byte[] message, int messageLength)
    {
        // Bytes in the buffer past messageLength are ignored. A null result means the greeting was
        // short or wrong, while malformed JSON after it surfaces as a JsonException from the
        // serializer.
        using var memoryStream = new MemoryStream(message, 0, messageLength);
        if (!ReadGreeting(memoryStream, GreetingV2))
            return null;
        return JsonSerializer.Deserialize<OnBoxServer?>(memoryStream);
    }

    /// <summary>
    /// Creates the response
    /// </summary>
    public static byte[] CreateV2Response(OnBoxServer server)
    {
        using var memoryStream = new MemoryStream();
        memoryStream.Write(GreetingV2);
        JsonSerializer.Serialize(memoryStream, server);
        return memoryStream.ToArray();
    }

    /// <summary>
    /// Reads the token.
    /// </summary>
    private static byte[] ReadToken(MemoryStream memoryStream)
    {
        var result = new byte[16];
        memoryStream.ReadAll(result, 0, 16);
        return result;
    }

    /// <summary>
    /// Reads the greeting.
    /// </summary>
    private static bool ReadGreeting(MemoryStream memoryStream, ReadOnlySpan<byte> serviceGreeting)
    {
        // A count from ReadAll below the greeting length means the message ended before the full
        // greeting. Both that case and any differing byte reject the message.
        var length = serviceGreeting.Length;
        var buffer = new byte[length];
        if (memoryStream.ReadAll(buffer, 0, length) != length)
            return false;
        if (!buffer.AsSpan().SequenceEqual(serviceGreeting))
            return false;
        return true;
    }

    private static ushort ReadLength(MemoryStream memoryStream)
    {
        var b1 = new byte[2];
        // ReadExactly throws if fewer than two bytes remain, and BitConverter decodes them in the
        // machine's byte order.
        memoryStream.ReadExactly(b1, 0, 2);
        return BitConverter.ToUInt16(b1, 0);
    }
}
