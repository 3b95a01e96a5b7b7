/*
 * Reports a session's status string, whether it has an interview, the interview's idle duration as
 * a decimal, URLs for documents and answers, and a list of errors.
 */
using System.Collections.Generic;

namespace LorraTia.HotDocsAdvance.Library
{
    public class AssemblySessionStatus
    {
        public string Status { get; set; }
        public bool HasInterview { get; set; }
        public decimal InterviewIdleDuration { get; set; }
        public string DocumentsUrl { get; set; }
        public string AnswersUrl { get; set; }
        public List<string> Errors { get; set; }
    }
}
