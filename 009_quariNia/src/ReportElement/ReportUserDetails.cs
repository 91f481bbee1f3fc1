/*
 * Holds the user identity and option values copied into a report.
 */
using System.Collections.Generic;

namespace quariNia.ReportElement
{
    public class ReportUserDetails
    {
        /// <summary>
        /// The parameterless constructor with public setters lets a serializer fill the object.
        /// </summary>
        internal ReportUserDetails() { }

        public ReportUserDetails(string aUserID, string aUserName, string aUserEmail, IDictionary<string, string> aUserOptions)
        {
            UserID = aUserID;
            UserName = aUserName;
            UserEmail = aUserEmail;
            // Stores the caller's dictionary itself, so later changes to it show up until the
            // report is serialised.
            UserOptions = aUserOptions;
        }

        public string UserID { get; set; }
        public string UserName { get; set; }
        public string UserEmail { get; set; }
        public IDictionary<string, string> UserOptions { get; set; }
    }
}
