namespace LorveLia
{
    using Microsoft.Office.Tools.Ribbon;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal sealed class ThisRibbonCollection : Microsoft.Office.Tools.Ribbon.RibbonCollectionBase
    {
        internal ThisRibbonCollection(RibbonFactory factory) : 
                base(factory)
        {
        }
        internal global::LorveLia.ThisRibbonCollection this[Microsoft.Office.Interop.Outlook.Inspector inspector]
        {
            get
            {
                return this.GetRibbonContextCollection<global::LorveLia.ThisRibbonCollection>(inspector);
            }
        }
        
        internal global::LorveLia.ThisRibbonCollection this[Microsoft.Office.Interop.Outlook.Explorer explorer]
        {
            get
            {
                return this.GetRibbonContextCollection<global::LorveLia.ThisRibbonCollection>(explorer);
            }
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal AbacusRibbon AbacusRibbon
        {
            get
            {
                return this.GetRibbon<AbacusRibbon>();
            }
        }
    }
}
