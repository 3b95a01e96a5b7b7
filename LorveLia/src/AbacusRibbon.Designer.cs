namespace LorveLia
{
    using Microsoft.Office.Tools.Ribbon;
    
    
    public partial class AbacusRibbon : Microsoft.Office.Tools.Ribbon.RibbonBase
    {
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public AbacusRibbon(System.ComponentModel.IContainer container) : 
                this()
        {
            if ((container != null))
            {
                container.Add(this);
            }
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public AbacusRibbon() : 
                base(Globals.Factory.GetRibbonFactory())
        {
            this.InitializeComponent();
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if ((disposing && (components != null)))
                {
                    components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        [System.Diagnostics.DebuggerStepThrough()]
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
                Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler d = new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnAttach_Click);
                if ((this._btnAttach != null))
                {
                    this._btnAttach.Click -= d; // the button is a managed object: its event directly (Mono has no ComAwareEventInfo)
                }
                this._btnAttach = value;
                if ((this._btnAttach != null))
                {
                    this._btnAttach.Click += d; // the button is a managed object: its event directly (Mono has no ComAwareEventInfo)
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
                Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler d = new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnLink_Click);
                if ((this._btnLink != null))
                {
                    this._btnLink.Click -= d; // the button is a managed object: its event directly (Mono has no ComAwareEventInfo)
                }
                this._btnLink = value;
                if ((this._btnLink != null))
                {
                    this._btnLink.Click += d; // the button is a managed object: its event directly (Mono has no ComAwareEventInfo)
                }
            }
        }
    }
}
