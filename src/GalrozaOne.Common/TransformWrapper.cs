/*
 * Forwards every call to an inner ICryptoTransform while recording what happened.
 * CanReuseTransform is true only when the last call was a final block, no call has thrown, the
 * wrapper is not disposed and the inner transform allows reuse. Block sizes and multi-block
 * support pass straight through.
 */
using System.Security.Cryptography;

/// <summary>
/// Crypto transform, deals with dirty calls.
/// </summary>
internal sealed class TransformWrapper : ICryptoTransform
{
    private readonly ICryptoTransform _transform;
    /// <summary>
    /// Set by any call that throws and never cleared, so a single failure blocks reuse for the
    /// wrapper's whole life.
    /// </summary>
    private bool _isBroken;
    private bool _isFinally;
    private bool _isDisposed;

    public TransformWrapper(ICryptoTransform transform)
    {
        _transform = transform;
    }

    public bool CanReuseTransform => !_isBroken && !_isDisposed && _isFinally && _transform.CanReuseTransform;

    bool ICryptoTransform.CanTransformMultipleBlocks => _transform.CanTransformMultipleBlocks;

    int ICryptoTransform.InputBlockSize => _transform.InputBlockSize;

    int ICryptoTransform.OutputBlockSize => _transform.OutputBlockSize;

    public void Dispose()
    {
        _transform.Dispose();
        _isDisposed = true;
    }

    public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer
        , int outputOffset)
    {
        return BrokenTransformBlock(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
    }

    private int BrokenTransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer
        , int outputOffset)
    {
        var r = default(int);
        // A stream part-way through is not reusable, so clearing the flag here means a block after
        // a final block withdraws reuse until the next final block.
        _isFinally = false;
        try
        {
            var s = _transform.TransformBlock(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
            r = s;
        }
        catch
        {
            _isBroken = true;
            throw;
        }
        return r;
    }

    public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
    {
        return BrokenTransformFinalBlock(inputBuffer, inputOffset, inputCount);
    }

    private byte[] BrokenTransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
    {
        var r = default(byte[]);
        // Set before the call, so if the inner call throws, _isBroken still blocks reuse.
        _isFinally = true;
        try
        {
            var s = _transform.TransformFinalBlock(inputBuffer, inputOffset, inputCount);
            r = s;
        }
        catch
        {
            _isBroken = true;
            throw;
        }
        return r;
    }
}
