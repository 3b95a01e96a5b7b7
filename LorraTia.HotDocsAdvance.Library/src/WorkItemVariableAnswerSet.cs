/*
 * Associates a matter id with a list of variable name and value string pairs; AnswerSet is a
 * public field that starts as an empty list.
 */
using System.Collections.Generic;

namespace LorraTia.HotDocsAdvance.Library
{
    public class VariableAndAnswer
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
    public class WorkItemVariableAnswerSet
    {
        public string MatterId { get; set; }
        public List<VariableAndAnswer> AnswerSet = new List<VariableAndAnswer>();

    }

}
