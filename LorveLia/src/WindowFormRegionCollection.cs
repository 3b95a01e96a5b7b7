/*
 * Holds the form regions of one Outlook window; ThisFormRegionCollection's indexers cast
 * GetFormRegions results to this type.
 */
namespace LorveLia
{
    using Microsoft.Office.Tools.Outlook;
    
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal sealed class WindowFormRegionCollection : Microsoft.Office.Tools.Outlook.FormRegionCollectionBase
    {
        public WindowFormRegionCollection(System.Collections.Generic.IList<IFormRegion> list) : 
                base(list)
        {
        }
    }
}
