namespace LantaDor.APXN.UI
{
    partial class WebViewForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WebViewForm));
            this.WebViewControl = new Microsoft.Web.WebView2.WinForms.WebView2();
            ((System.ComponentModel.ISupportInitialize)(this.WebViewControl)).BeginInit();
            this.SuspendLayout();
            // 
            // WebViewControl
            // 
            this.WebViewControl.CreationProperties = null;
            this.WebViewControl.DefaultBackgroundColor = System.Drawing.Color.White;
            this.WebViewControl.Location = new System.Drawing.Point(0, 0);
            this.WebViewControl.Margin = new System.Windows.Forms.Padding(0);
            this.WebViewControl.Name = "WebViewControl";
            this.WebViewControl.Size = new System.Drawing.Size(462, 383);
            this.WebViewControl.TabIndex = 0;
            this.WebViewControl.ZoomFactor = 1D;
            // 
            // WebViewForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(462, 385);
            this.Controls.Add(this.WebViewControl);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "WebViewForm";
            this.Load += new System.EventHandler(this.WebViewForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.WebViewControl)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private Microsoft.Web.WebView2.WinForms.WebView2 WebViewControl;
    }
}
