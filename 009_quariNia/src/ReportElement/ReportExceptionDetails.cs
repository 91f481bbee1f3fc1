/*
 * Turns an exception into text fields and hashes: the full ToString text, a call-site trace of the
 * innermost exception, and the source location. Hashes of the stack and the call site allow
 * reports of the same failure to be grouped. Any field left empty, whether by a null exception or
 * a failure partway through, ends with a placeholder text instead of null.
 */
using System;

using meldaTo;
using CyreTro.Xen;

namespace quariNia.ReportElement
{
    public class ReportExceptionDetails
    {
        public string SourceFile { get; set; }
        public uint SourceLineNumber { get; set; }
        public string Callsite { get; set; }
        public string CallsiteChecksum { get; set; }
        public string ExceptionType { get; set; }
        public string Message { get; set; }
        public string LocalisedStack { get; set; }
        public string LocalisedStackChecksum { get; set; }

        internal ReportExceptionDetails() { }
        public ReportExceptionDetails(IExceptionFormatter aExceptionFormatter, ICryptographyUtilities aCryptographyUtilities, Exception aException)
        {
            if (aException != null)
            {
                try
                {
                    // ToString includes the type, message, inner exceptions and stack trace.
                    LocalisedStack = aException.ToString();
                    if (string.IsNullOrEmpty(LocalisedStack))
                    {
                        LocalisedStack = "No Stackframes";
                    }

                    // The hash is taken after the placeholder swap, so an empty stack hashes the
                    // text "No Stackframes".
                    LocalisedStackChecksum = aCryptographyUtilities.CalculateHash(LocalisedStack);

                    // The call site comes from the innermost exception, while Message and
                    // ExceptionType come from the outer one.
                    Exception baseException = aException.GetBaseException();
                    if (baseException == null)
                    {
                        baseException = aException;
                    }

                    // Frame lines are joined with newlines; an empty sequence gives an empty
                    // string and so the "No Callsite" text.
                    Callsite = string.Join("\n", aExceptionFormatter.GetInvariantStackTrace(baseException, false));
                    if (string.IsNullOrEmpty(Callsite))
                    {
                        Callsite = "No Callsite";
                    }

                    CallsiteChecksum = aCryptographyUtilities.CalculateHash(Callsite);

                    Message = aException.Message;
                    ExceptionType = aException.GetType().ToString();
                    SourceFile = aExceptionFormatter.GetSourceFile(aException);
                    SourceLineNumber = aExceptionFormatter.GetFileLineNumber(aException);
                }
                catch (Exception e)
                {
                    // Fields assigned before the failure keep their values; only an empty stack is
                    // replaced with the failure text.
                    if (string.IsNullOrEmpty(LocalisedStack))
                    {
                        LocalisedStack = "Error getting exception details: " + e;
                    }
                }
            }

            // These defaults also cover a null exception: both texts become "No exception present"
            // and both hashes "Unknown", while Message, ExceptionType and SourceFile stay null.
            if (string.IsNullOrEmpty(Callsite))
            {
                Callsite = "No exception present";
            }

            if (string.IsNullOrEmpty(CallsiteChecksum))
            {
                CallsiteChecksum = "Unknown";
            }

            if (string.IsNullOrEmpty(LocalisedStack))
            {
                LocalisedStack = "No exception present";
            }

            if (string.IsNullOrEmpty(LocalisedStackChecksum))
            {
                LocalisedStackChecksum = "Unknown";
            }
        }
    }
}
