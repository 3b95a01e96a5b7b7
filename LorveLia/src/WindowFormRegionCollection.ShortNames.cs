/*
 * Holds the form regions of a single explorer or inspector window; ThisFormRegionCollection's
 * indexers return this type.
 */
namespace LorveLia
{
    using Outlook = Microsoft.Office.Interop.Outlook;
    using Microsoft.Office.Tools.Outlook;
    using System.Diagnostics;
    using System.Collections.Generic;

    [DebuggerNonUserCode]
    internal sealed class WindowFormRegionCollection : FormRegionCollectionBase
    {
        public WindowFormRegionCollection(IList<IFormRegion> list)
                : base(list)
        {
        }
    }
}
