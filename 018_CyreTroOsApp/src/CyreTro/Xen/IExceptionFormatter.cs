using System;
using System.Collections.Generic;

namespace CyreTro.Xen
{
    /// <summary>
    /// Reads where an exception came from out of its stack.
    /// </summary>
    public interface IExceptionFormatter
    {
        /// <summary>
        /// One line a frame, innermost first, naming the method without the runtime's localised
        /// words, so the same fault gives the same lines on every device. With aIncludeFileInfo the
        /// source file and line follow each method that has them.
        /// </summary>
        IEnumerable<string> GetInvariantStackTrace(Exception aException, bool aIncludeFileInfo);

        /// <summary>
        /// The source file of the innermost frame that has one; null when none has.
        /// </summary>
        string GetSourceFile(Exception aException);

        /// <summary>
        /// The line of that frame; 0 when no frame has one.
        /// </summary>
        uint GetFileLineNumber(Exception aException);
    }
}
