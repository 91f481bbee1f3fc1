/*
 * Turns an exception's stack into text lines, one per frame, and finds the first frame that has
 * source file information. GetInvariantStackTrace formats every frame through FormatMethod.
 * GetSourceFile and GetFileLineNumber each rebuild the trace with file info on and read the same
 * frame, returning null or 0 when no frame has a file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace CyreTro.Xen
{
    /// <summary>
    /// IExceptionFormatter over System.Diagnostics.StackTrace; file and line come from the debug
    /// symbols, when the build ships them.
    /// </summary>
    public class ExceptionFormatter : IExceptionFormatter
    {
        public IEnumerable<string> GetInvariantStackTrace(Exception aException, bool aIncludeFileInfo)
        {
            var lines = new List<string>();
            foreach (StackFrame frame in new StackTrace(aException, aIncludeFileInfo).GetFrames())
            {
                string line = FormatMethod(frame.GetMethod());
                if (aIncludeFileInfo && frame.GetFileName() != null)
                {
                    // A frame with symbols reads, for example, "Ns.Type.Run(Int32) in
                    // Program.cs:12"; without a file name the suffix is left off.
                    line += string.Format(" in {0}:{1}", frame.GetFileName(), frame.GetFileLineNumber());
                }
                lines.Add(line);
            }
            return lines;
        }

        public string GetSourceFile(Exception aException)
        {
            StackFrame frame = FirstFrameWithFile(aException);
            return (frame != null) ? frame.GetFileName() : null;
        }

        public uint GetFileLineNumber(Exception aException)
        {
            StackFrame frame = FirstFrameWithFile(aException);
            return (frame != null) ? (uint)frame.GetFileLineNumber() : 0;
        }

        private static StackFrame FirstFrameWithFile(Exception aException)
        {
            // Frames run from the throw point outward, so this is the frame nearest the throw that
            // symbols can place.
            return new StackTrace(aException, true).GetFrames().FirstOrDefault(f => f.GetFileName() != null);
        }

        private static string FormatMethod(MethodBase aMethod)
        {
            if (aMethod == null)
            {
                return "<unknown>";
            }
            string type = (aMethod.DeclaringType != null) ? aMethod.DeclaringType.FullName + "." : string.Empty;
            // Only short type names are used, so a method taking an int and a string shows as
            // "Run(Int32, String)".
            string parameters = string.Join(", ", aMethod.GetParameters().Select(p => p.ParameterType.Name));
            return string.Format("{0}{1}({2})", type, aMethod.Name, parameters);
        }
    }
}
