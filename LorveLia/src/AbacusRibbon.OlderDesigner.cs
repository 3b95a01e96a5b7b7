/*
 * Adds an "ABACUS" tab to Outlook's main window, with an Email group that holds two large buttons.
 * Each button's click calls Globals.LorveLia.CallAbacusMO with a fixed action word ("LINK" or
 * "ATTACH"). The button properties' setters move the Click handler onto whatever button is
 * assigned, so the assignments in InitializeComponent are what connect the clicks. The base
 * constructor reads Globals.Factory, which the add-in constructor sets, so the add-in must exist
 * before any ribbon is built.
 */
namespace LorveLia
{
    using Microsoft.Office.Tools.Ribbon;
    using Outlook = Microsoft.Office.Interop.Outlook;
    using Office = Microsoft.Office.Core;
    using System.ComponentModel;
    using System.Diagnostics;

    public partial class AbacusRibbon : RibbonBase
    {
        [DebuggerNonUserCode()]
        public AbacusRibbon(System.ComponentModel.IContainer container)
                : this()
        {
            // A null container is skipped. Otherwise the ribbon is added to the container, which
            // takes charge of disposing it.
            if ((container != null))
            {
                container.Add(this);
            }
        }

        [DebuggerNonUserCode()]
        public AbacusRibbon()
                : base(Globals.Factory.GetRibbonFactory())
        {
            this.InitializeComponent();
        }

        [DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            try
            {
                // The components are released only on an explicit dispose. The finally block makes
                // base.Dispose run even if components.Dispose throws.
                if ((disposing && components != null))
                {
                    components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// The tab and the group stay suspended while their children are added, and are laid out
        /// once at the end. The images come from the resource file by key, so renaming a button
        /// needs its resource key renamed too.
        /// </summary>
        [DebuggerStepThrough()]
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AbacusRibbon));
            this.AbacusTab = this.Factory.CreateRibbonTab();
            this.grpEmail = this.Factory.CreateRibbonGroup();
            this.btnLink = this.Factory.CreateRibbonButton();
            this.btnAttach = this.Factory.CreateRibbonButton();
            this.AbacusTab.SuspendLayout();
            this.grpEmail.SuspendLayout();
            // 
            // AbacusTab
            // 
            this.AbacusTab.Groups.Add(this.grpEmail);
            this.AbacusTab.Label = "ABACUS";
            this.AbacusTab.Name = "AbacusTab";
            // 
            // grpEmail
            // 
            this.grpEmail.Items.Add(this.btnLink);
            this.grpEmail.Items.Add(this.btnAttach);
            this.grpEmail.Label = "Email";
            this.grpEmail.Name = "grpEmail";
            // 
            // btnLink
            // 
            this.btnLink.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnLink.Image = ((System.Drawing.Image)(resources.GetObject("btnLink.Image")));
            this.btnLink.Label = "Link to Abacus";
            this.btnLink.Name = "btnLink";
            this.btnLink.ShowImage = true;
            // 
            // btnAttach
            // 
            this.btnAttach.ControlSize = Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnAttach.Image = ((System.Drawing.Image)(resources.GetObject("btnAttach.Image")));
            this.btnAttach.Label = "Save Attachments";
            this.btnAttach.Name = "btnAttach";
            this.btnAttach.ShowImage = true;
            // 
            // AbacusRibbon
            // 
            this.Name = "AbacusRibbon";
            this.RibbonType = "Microsoft.Outlook.Explorer";
            this.Tabs.Add(this.AbacusTab);
            this.AbacusTab.ResumeLayout(false);
            this.AbacusTab.PerformLayout();
            this.grpEmail.ResumeLayout(false);
            this.grpEmail.PerformLayout();
        }

        internal virtual Microsoft.Office.Tools.Ribbon.RibbonTab AbacusTab
        {
            get
            {
                return this._AbacusTab;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                this._AbacusTab = value;
            }
        }

        internal virtual Microsoft.Office.Tools.Ribbon.RibbonGroup grpEmail
        {
            get
            {
                return this._grpEmail;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                this._grpEmail = value;
            }
        }

        public virtual Microsoft.Office.Tools.Ribbon.RibbonButton btnAttach
        {
            get
            {
                return this._btnAttach;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                // Delegates with the same target and method compare equal, so removing this new
                // delegate detaches the one added for the previous button.
                RibbonControlEventHandler eventHandler = new RibbonControlEventHandler(this.btnAttach_Click);
                if (this._btnAttach != null)
                {
                    new System.Runtime.InteropServices.ComAwareEventInfo(typeof(Microsoft.Office.Tools.Ribbon.RibbonButton), "Click").RemoveEventHandler(this._btnAttach, eventHandler);
                }
                this._btnAttach = value;
                if (this._btnAttach != null)
                {
                    new System.Runtime.InteropServices.ComAwareEventInfo(typeof(Microsoft.Office.Tools.Ribbon.RibbonButton), "Click").AddEventHandler(this._btnAttach, eventHandler);
                }
            }
        }

        public virtual Microsoft.Office.Tools.Ribbon.RibbonButton btnLink
        {
            get
            {
                return this._btnLink;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                RibbonControlEventHandler eventHandler = new RibbonControlEventHandler(this.btnLink_Click);
                if (this._btnLink != null)
                {
                    new System.Runtime.InteropServices.ComAwareEventInfo(typeof(Microsoft.Office.Tools.Ribbon.RibbonButton), "Click").RemoveEventHandler(this._btnLink, eventHandler);
                }
                this._btnLink = value;
                if (this._btnLink != null)
                {
                    new System.Runtime.InteropServices.ComAwareEventInfo(typeof(Microsoft.Office.Tools.Ribbon.RibbonButton), "Click").AddEventHandler(this._btnLink, eventHandler);
                }
            }
        }
        
        /// <summary>
        /// Because no mail item is passed, the external process gets only "LINK" as its arguments.
        /// The click waits until that process exits, and the cancel result is ignored.
        /// </summary>
        private void btnLink_Click(object sender, RibbonControlEventArgs e)
        {
            bool cancel = false;
            Globals.LorveLia.CallAbacusMO("LINK", null, ref cancel);
        }

        /// <summary>
        /// Works like btnLink_Click, but sends "ATTACH".
        /// </summary>
        private void btnAttach_Click(object sender, RibbonControlEventArgs e)
        {
            bool cancel = false;
            Globals.LorveLia.CallAbacusMO("ATTACH", null, ref cancel);
        }
    }
}
