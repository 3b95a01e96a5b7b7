// Stand-in for the add-in runtime's attribute assembly (the mail client's add-in host can't be
// had here): only the attribute that the add-in class carries.
using System;

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StartupObjectAttribute : Attribute
    {
        public StartupObjectAttribute(int index) { Index = index; }
        public int Index { get; }
    }
}
