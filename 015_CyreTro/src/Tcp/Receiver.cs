/*
 * Base for the receive strategies. A subclass's Add takes incoming buffers and keeps the wanted
 * bytes as segments, with a running total. Any bytes past the end are kept as Excess. Once Add
 * reports completion, InvokeCallback hands the segments and total to the callback.
 * InvokeEndOfStream signals a closed stream by passing null and zero.
 */
using System;
using System.Collections.Generic;

namespace CyreTro.Tcp
{
    internal abstract class Receiver
    {
        private readonly Action<IEnumerable<byte[]>, int> iCallback;
        private readonly List<byte[]> iSegments;
        private int iTotal;
        private byte[] iExcess;

        /// <summary>
        /// Returns true once the subclass's read is complete; bytes after that point go to Excess,
        /// not the segments.
        /// </summary>
        public abstract bool Add(byte[] aBuffer);

        protected Receiver(Action<IEnumerable<byte[]>, int> aCallback)
        {
            iCallback = aCallback;
            iSegments = new List<byte[]>();
            iTotal = 0;
        }

        protected void AddSegment(byte[] aSegment)
        {
            iSegments.Add(aSegment);
            iTotal += aSegment.Length;
        }

        /// <summary>
        /// Copies the slice so the stored segment never shares the caller's buffer.
        /// </summary>
        protected void AddSegment(byte[] aBuffer, int aOffset, int aCount)
        {
            byte[] buffer = new byte[aCount];
            Array.Copy(aBuffer, aOffset, buffer, 0, aCount);
            iSegments.Add(buffer);
            iTotal += aCount;
        }

        protected void SetExcess(byte[] aBuffer, int aOffset, int aCount)
        {
            iExcess = new byte[aCount];
            Array.Copy(aBuffer, aOffset, iExcess, 0, aCount);
        }

        public void InvokeCallback()
        {
            iCallback(iSegments, iTotal);
        }

        public void InvokeEndOfStream()
        {
            iCallback(null, 0);
        }

        public byte[] Excess
        {
            get
            {
                return iExcess;
            }
        }
    }
}
