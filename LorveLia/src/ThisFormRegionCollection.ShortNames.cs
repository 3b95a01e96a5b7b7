namespace LorveLia
{
    using Outlook = Microsoft.Office.Interop.Outlook;
    using Microsoft.Office.Tools.Outlook;
    using System.Diagnostics;
    using System.Collections.Generic;

    /// <summary>
    /// Gives access to the add-in's form regions, filtered by the Outlook window they belong to.
    /// </summary>
    [DebuggerNonUserCode]
    internal sealed class ThisFormRegionCollection : FormRegionCollectionBase
    {
        public ThisFormRegionCollection(IList<IFormRegion> list)
                : base(list)
        {
        }

        /// <summary>
        /// Looks up the regions in one explorer window through Globals.LorveLia, so it needs the
        /// add-in to be initialized first.
        /// </summary>
        internal WindowFormRegionCollection this[Outlook.Explorer explorer]
        {
            get
            {
                return ((WindowFormRegionCollection)(Globals.LorveLia.GetFormRegions(explorer, typeof(WindowFormRegionCollection))));
            }
        }

        /// <summary>
        /// Same lookup as the explorer indexer, but for an inspector window.
        /// </summary>
        internal WindowFormRegionCollection this[Outlook.Inspector inspector]
        {
            get
            {
                return ((WindowFormRegionCollection)(Globals.LorveLia.GetFormRegions(inspector, typeof(WindowFormRegionCollection))));
            }
        }
    }
}
