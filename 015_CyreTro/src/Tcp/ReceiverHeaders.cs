/*
 * Splits incoming bytes into header lines ending in LF, drops a CR just before the LF, and stops
 * at the first empty line. Each complete line is added as one segment. A line not yet ended is
 * held in iHeader, with its length in iBytes, until a later buffer brings its LF. Bytes after the
 * empty line become Excess for whatever reads next.
 */
using System;
using System.Collections.Generic;

namespace CyreTro.Tcp
{
    internal class ReceiverHeaders : Receiver
    {
        private const byte kCarriageReturn = 13;
        private const byte kLineFeed = 10;

        /// <summary>
        /// Pieces of the current unfinished line, in arrival order; iBytes is their total length.
        /// </summary>
        private List<byte[]> iHeader;
        private int iBytes;

        public ReceiverHeaders(Action<IEnumerable<byte[]>, int> aCallback)
            : base(aCallback)
        {
            iHeader = new List<byte[]>();
            iBytes = 0;
        }

        public override bool Add(byte[] aBuffer)
        {
            int offset = 0;
            int length = aBuffer.Length;

            while (true)
            {
                int i = Index(aBuffer, length, offset, kLineFeed);

                // Index returns length when no LF lies at or after offset.
                if (i < length)
                { // located a newline character
                    byte[] line = CreateLine(aBuffer, offset, i);
                    i++; // skip the newline

                    // CreateLine returns null only for an empty line, which ends the headers.
                    if (line == null)
                    { // reached end of headers
                        int excess = length - i;
                        if (excess > 0)
                        {
                            SetExcess(aBuffer, i, excess);
                        }

                        return true;
                    }

                    AddSegment(line);
                    offset = i;
                }
                else
                { // no newline character in this part of stream
                    if (offset == 0)
                    { // beginning of buffer
                        // The whole buffer is kept without copying, since no line started inside
                        // it.
                        iHeader.Add(aBuffer);
                        iBytes += length;
                    }
                    else
                    { // not beginning of buffer - must copy required part
                        int remaining = length - offset;

                        byte[] remainder = new byte[remaining];
                        Array.Copy(aBuffer, offset, remainder, 0, remaining);

                        iHeader.Add(remainder);
                        iBytes += remaining;
                    }

                    // False asks for more buffers; the held piece becomes the start of the next
                    // line.
                    return false;
                }
            }
        }

        /// <summary>
        /// Builds a line from the held pieces plus aBuffer[aOffset..aIndex), drops one trailing CR
        /// and clears the held pieces; returns null when the result is empty.
        /// </summary>
        private byte[] CreateLine(byte[] aBuffer, int aOffset, int aIndex)
        {
            int count = aIndex - aOffset;

            // remove carriage return
            if (count > 0 && aBuffer[aIndex - 1] == kCarriageReturn)
            {
                // The CR lies in this buffer, so it is simply left out of the copy.
                count--;

                int total = iBytes + count;

                if (total == 0)
                {
                    return null;
                }

                byte[] combined = new byte[total];
                int position = 0;

                if (iBytes > 0)
                {
                    foreach (byte[] buffer in iHeader)
                    {
                        Array.Copy(buffer, 0, combined, position, buffer.Length);
                        position += buffer.Length;
                    }

                    iHeader.Clear();
                    iBytes = 0;
                }

                if (count > 0)
                {
                    Array.Copy(aBuffer, aOffset, combined, position, count);
                }

                return combined;
            }

            // Any CR is not in this buffer's slice here; it may end the held piece, as when one
            // buffer ends with CR and the next starts with LF, so it is checked after combining.
            int allBytes = iBytes + count;

            if (allBytes == 0)
            {
                return null;
            }

            byte[] allBuffer = new byte[allBytes];
            int pos = 0;

            if (iBytes > 0)
            {
                foreach (byte[] buffer in iHeader)
                {
                    Array.Copy(buffer, 0, allBuffer, pos, buffer.Length);
                    pos += buffer.Length;
                }

                iHeader.Clear();
                iBytes = 0;
            }

            if (count > 0)
            {
                Array.Copy(aBuffer, aOffset, allBuffer, pos, count);
            }

            // For example, held bytes "Host\r" with count zero give a five-byte buffer that is cut
            // to "Host"; a lone held CR gives an empty line.
            if (allBuffer[allBytes - 1] == kCarriageReturn)
            {
                if (allBytes == 1)
                {
                    return null;
                }

                byte[] line = new byte[allBytes - 1];
                Array.Copy(allBuffer, 0, line, 0, allBytes - 1);

                return line;
            }

            return allBuffer;
        }

        /// <summary>
        /// Returns the index of the first aByte at or after aOffset, or aLength if there is none.
        /// </summary>
        private int Index(byte[] aBuffer, int aLength, int aOffset, byte aByte)
        {
            int i = aOffset;

            while (i < aLength)
            {
                if (aBuffer[i] == aByte)
                {
                    break;
                }

                i++;
            }

            return i;
        }
    }
}
