using System;
using System.IO;

namespace GalrozaOne.Utility
{
    /// <summary>
    /// <see cref="SeekOrigin"/> extensions
    /// </summary>
    public static class SeekOriginExtensions
    {
        /// <summary>
        /// Computes new stream position.
        /// If target position is negative then result is 0.
        /// If target position is beyond total length then result is total length.
        /// </summary>
        /// <param name="seekOrigin">The seek origin.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="currentPosition">The current position.</param>
        /// <param name="totalLength">The total length.</param>
        /// <returns></returns>
        public static long ComputePosition(this SeekOrigin seekOrigin, long offset, long currentPosition, long totalLength)
        {
            // Clamps the raw result into [0, totalLength]; for example offset -10 from Begin gives
            // 0, and End with offset 5 on length 100 gives 100, not 105.
            var position = seekOrigin.ComputeRawPosition(offset, currentPosition, totalLength);
            if (position < 0)
                return 0;
            // Equal to totalLength is allowed and kept, so a position exactly at the end is a
            // valid result.
            if (position > totalLength)
                return totalLength;
            return position;
        }

        /// <summary>
        /// Computes new stream position.
        /// </summary>
        /// <param name="seekOrigin">The seek origin.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="currentPosition">The current position.</param>
        /// <param name="totalLength">The total length.</param>
        /// <returns></returns>
        public static long ComputeRawPosition(this SeekOrigin seekOrigin, long offset, long currentPosition, long totalLength)
        {
            long position;
            switch (seekOrigin)
            {
                case SeekOrigin.Begin:
                    position = offset;
                    break;
                case SeekOrigin.Current:
                    // Plain long addition with no overflow check; the caller's clamping only
                    // applies after this sum.
                    position = currentPosition + offset;
                    break;
                case SeekOrigin.End:
                    // End-relative offsets are usually zero or negative; length 100 with offset
                    // -30 gives 70.
                    position = totalLength + offset;
                    break;
                default:
                    // Any value outside the three named origins, such as a cast integer, is
                    // rejected here rather than guessed.
                    throw new ArgumentOutOfRangeException(nameof(seekOrigin));
            }
            return position;
        }
    }
}
