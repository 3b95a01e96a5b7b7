/*
 * Pairs a Guid session id with a string core session id and two URL strings: one for the interview
 * script and one for service metadata.
 */
using System;

namespace LorraTia.HotDocsAdvance.Library
{
    public class AssemblySession
    {
        public Guid HdaSessionId { get; set; }
        public string CoreSessionId { get; set; }
        public string InterviewJsUrl { get; set; }
        public string ServiceMetadataUrl { get; set; }
    }
}
