/*
 * Exposes Thread.Interrupt as an extension method on Thread.
 */
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;

static class ThreadExtensions
{
    public static void InterruptThread(this Thread thread)
    {
        thread.Interrupt();
    }
}
