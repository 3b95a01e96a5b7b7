/*
 * Describes a template's metadata and variables: title, file name, id, description, type and
 * product strings, then arrays of dependencies, variables and dialogs. Each Variable has a name, a
 * type string, dialogs, template names, select options, untyped table options and a maximum repeat
 * depth. Each Selectoption pairs a key with a type string.
 */
namespace LorraTia.HotDocsAdvance.Library
{
    public class TemplatePackageVersionVariableData
    {
        public string title { get; set; }
        public string fileName { get; set; }
        public string templateId { get; set; }
        public string description { get; set; }
        public string templateType { get; set; }
        public string productName { get; set; }
        public string productVersion { get; set; }
        public object[] dependencies { get; set; }
        public Variable[] variables { get; set; }
        public object[] dialogs { get; set; }
    }

    public class Variable
    {
        public string name { get; set; }
        public string type { get; set; }
        public object[] dialogs { get; set; }
        public string[] templates { get; set; }
        public Selectoption[] selectOptions { get; set; }
        public object tableOptions { get; set; }
        public int maxRepeatDepth { get; set; }
    }

    public class Selectoption
    {
        public string key { get; set; }
        public string type { get; set; }
    }

}
