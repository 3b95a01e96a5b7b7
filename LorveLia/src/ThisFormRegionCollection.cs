/*
 * Gives access to the add-in's form regions and returns the ones for a given Outlook Explorer or
 * Inspector window, by asking Globals.LorveLia.GetFormRegions for the WindowFormRegionCollection
 * type.
 */
namespace LorveLia
{
    using Microsoft.Office.Tools.Outlook;
    
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal sealed class ThisFormRegionCollection : Microsoft.Office.Tools.Outlook.FormRegionCollectionBase
    {
        public ThisFormRegionCollection(System.Collections.Generic.IList<IFormRegion> list) : 
                base(list)
        {
        }
        
        internal global::LorveLia.WindowFormRegionCollection this[Microsoft.Office.Interop.Outlook.Explorer explorer]
        {
            get
            {
                // The cast throws InvalidCastException if GetFormRegions returns a non-null object
                // of another type; a null result passes through as null.
                return ((global::LorveLia.WindowFormRegionCollection)(Globals.LorveLia.GetFormRegions(explorer, typeof(global::LorveLia.WindowFormRegionCollection))));
            }
        }
        
        internal global::LorveLia.WindowFormRegionCollection this[Microsoft.Office.Interop.Outlook.Inspector inspector]
        {
            get
            {
                return ((global::LorveLia.WindowFormRegionCollection)(Globals.LorveLia.GetFormRegions(inspector, typeof(global::LorveLia.WindowFormRegionCollection))));
            }
        }
    }
}
