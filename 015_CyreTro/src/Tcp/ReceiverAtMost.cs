/*
 * Takes at most the given number of bytes from one buffer: Add always reports completion, keeps up
 * to the limit as a segment and leaves any surplus as excess.
 */
using System;
using System.Collections.Generic;

namespace CyreTro.Tcp
{
    internal class ReceiverAtMost : Receiver
    {
        private int iBytes;

        public ReceiverAtMost(Action<IEnumerable<byte[]>, int> aCallback, int aBytes)
            : base(aCallback)
        {
            iBytes = aBytes;
        }

        public override bool Add(byte[] aBuffer)
        {
            if (aBuffer.Length > iBytes)
            {
                AddSegment(aBuffer, 0, iBytes);
                SetExcess(aBuffer, iBytes, aBuffer.Length - iBytes);
            }
            else
            {
                AddSegment(aBuffer);
                iBytes -= aBuffer.Length;
            }

            return true;
        }
    }
}
