using System;
using System.Collections.Generic;
using System.Reflection;

namespace ModuleA.Utilities
{
    /// <summary>
    /// Reads the word processor's late-bound built-in document properties by name into BuiltInDocumentProperties
    /// (as text; a property that can't be read is kept as an empty string).
    /// </summary>
    public class WordInterOp
    {
        public Dictionary<string, string> BuiltInDocumentProperties { get; } = new Dictionary<string, string>();

        public void SetBuiltInProperty(object builtInProps, string propertyName)
        {
            string value = "";
            try
            {
                object prop = builtInProps.GetType().InvokeMember("Item", BindingFlags.GetProperty, null, builtInProps, new object[] { propertyName });
                object raw = prop.GetType().InvokeMember("Value", BindingFlags.GetProperty, null, prop, new object[0]);
                value = raw == null ? "" : Convert.ToString(raw);
            }
            catch (Exception)
            {
                value = "";
            }
            BuiltInDocumentProperties[propertyName] = value;
        }
    }
}
