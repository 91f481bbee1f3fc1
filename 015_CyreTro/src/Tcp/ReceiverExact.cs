/*
 * Collects exactly the given number of bytes across as many buffers as needed, and reports
 * completion only when that count is reached.
 */
using System;
using System.Collections.Generic;

namespace CyreTro.Tcp
{
    internal class ReceiverExact : Receiver
    {
        private int iRemaining;

        public ReceiverExact(Action<IEnumerable<byte[]>, int> aCallback, int aBytes)
            : base(aCallback)
        {
            iRemaining = aBytes;
        }

        public override bool Add(byte[] aBuffer)
        {
            // For example, with 3 bytes remaining and a 5-byte buffer, 3 bytes go to the segments
            // and 2 become excess.
            if (aBuffer.Length > iRemaining)
            {
                AddSegment(aBuffer, 0, iRemaining);
                SetExcess(aBuffer, iRemaining, aBuffer.Length - iRemaining);

                return true;
            }
            else
            {
                AddSegment(aBuffer);

                iRemaining -= aBuffer.Length;
                return iRemaining == 0;
            }
        }
    }
}
