/*
 * Holds the result of finishing an interview: an integer status, lists of available documents and
 * assembly errors, a count of unanswered variables, a pending-items flag, two follow-up URLs, and
 * a download expiry time kept as a raw string.
 */
using System.Collections.Generic;

namespace LorraTia.HotDocsAdvance.Library
{
    public class AssemblySessionFinishCurrentInterview
    {
        public int Status { get; set; }
        public List<string> AvailableDocuments { get; set; }
        public List<string> AssemblyErrors { get; set; }
        public int UnansweredVariables { get; set; }
        public bool HasPendingItems { get; set; }

        public string ContinueNextInterviewUrl { get; set; }
        public string ReturnToInterviewUrl { get; set; }

        public string DownloadExpireTime { get; set; }
    }
}
