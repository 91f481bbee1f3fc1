// Stand-in for Microsoft.AppCenter.Crashes of the App Center SDK (Crashes, ErrorReport,
// ErrorAttachmentLog, UserConfirmation and the report events); it sends nothing.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Crashes
{
    public enum UserConfirmation
    {
        DontSend,
        Send,
        AlwaysSend
    }

    public class ErrorReport
    {
        public string Id { get; set; }
    }

    public class ErrorAttachmentLog
    {
        private readonly byte[] iData;
        private readonly string iFileName;
        private readonly string iContentType;

        private ErrorAttachmentLog(byte[] aData, string aFileName, string aContentType)
        {
            iData = aData;
            iFileName = aFileName;
            iContentType = aContentType;
        }

        public static ErrorAttachmentLog AttachmentWithText(string aText, string aFileName)
        {
            return new ErrorAttachmentLog(System.Text.Encoding.UTF8.GetBytes(aText ?? string.Empty), aFileName, "text/plain");
        }

        public static ErrorAttachmentLog AttachmentWithBinary(byte[] aData, string aFileName, string aContentType)
        {
            return new ErrorAttachmentLog(aData, aFileName, aContentType);
        }
    }

    public class SendingErrorReportEventArgs : EventArgs
    {
        public ErrorReport Report { get; set; }
    }

    public class SentErrorReportEventArgs : EventArgs
    {
        public ErrorReport Report { get; set; }
    }

    public class FailedToSendErrorReportEventArgs : EventArgs
    {
        public ErrorReport Report { get; set; }
        public Exception Exception { get; set; }
    }

    /// <summary>
    /// Keeps the hooks the app sets; with no crash upload of its own it never calls them, and
    /// TrackError goes nowhere.
    /// </summary>
    public static class Crashes
    {
        public static event EventHandler<SendingErrorReportEventArgs> SendingErrorReport;
        public static event EventHandler<SentErrorReportEventArgs> SentErrorReport;
        public static event EventHandler<FailedToSendErrorReportEventArgs> FailedToSendErrorReport;

        public static Func<bool> ShouldAwaitUserConfirmation { get; set; }

        public static Func<ErrorReport, IEnumerable<ErrorAttachmentLog>> GetErrorAttachments { get; set; }

        /// <summary>
        /// The confirmation is ignored here, while the App Center SDK uses it to send, always send
        /// or drop the crash reports it held back waiting for the user's answer.
        /// </summary>
        public static void NotifyUserConfirmation(UserConfirmation aConfirmation)
        {
        }

        public static void TrackError(Exception aException, IDictionary<string, string> aProperties = null)
        {
        }
    }
}
