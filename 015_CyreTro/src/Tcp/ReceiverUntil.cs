/*
 * Collects bytes up to the first separator byte. The separator itself is dropped: bytes before it
 * become segments and bytes after it become Excess.
 */
using System;
using System.Collections.Generic;

namespace CyreTro.Tcp
{
    internal class ReceiverUntil : Receiver
    {
        private readonly byte iSeparator;

        public ReceiverUntil(Action<IEnumerable<byte[]>, int> aCallback, byte aSeparator)
            : base(aCallback)
        {
            iSeparator = aSeparator;
        }

        public override bool Add(byte[] aBuffer)
        {
            int index = Index(aBuffer, iSeparator);

            // Index returns the buffer length when the separator is absent; the whole buffer is
            // then kept and Add returns false to ask for more.
            if (index < aBuffer.Length)
            {
                if (index > 0)
                {
                    AddSegment(aBuffer, 0, index);
                }

                // Skips the separator so it lands in neither the segments nor the excess.
                index++;

                int excess = aBuffer.Length - index;

                if (excess > 0)
                {
                    SetExcess(aBuffer, index, excess);
                }

                return true;
            }

            AddSegment(aBuffer);

            return false;
        }

        private int Index(byte[] aBuffer, byte aByte)
        {
            int i = 0;

            foreach (byte b in aBuffer)
            {
                if (b == aByte)
                {
                    break;
                }

                i++;
            }

            return i;
        }
    }
}
