/*
 * Shows a web page in a WebView2 control and can expose a host object to the page's scripts. The
 * constructor only stores the title, size, URL and object. The async Load handler creates the
 * browser environment, waits for the core, registers the object under _name and then navigates.
 * The object closes the window by invoking its RequestClose action.
 */
using ZalsaLix.APXN.Interfaces;
using System;
using System.Windows.Forms;

using Microsoft.Web.WebView2.Core;
using System.Threading.Tasks;

namespace ZalsaLix.UI
{
	public class WebViewForm : Form
	{
		/// <summary>
		/// This flag is static and shared by every instance; when it is true, new environments open
		/// remote debugging on port 9222.
		/// </summary>
		public static bool InTesting = false;

		private readonly string _url;
		private readonly string _name;
		private readonly IScriptingObject _scriptingObject;

		public WebViewForm(string title, string url, int height, int width, string name = "", IScriptingObject scriptingObject = null)
		{
			InitializeComponent();

			Text = title;

			Height = height;
			Width = width;
			CenterToScreen();

			_url = url;
			_name = name;
			_scriptingObject = scriptingObject;
		}

		private async void WebViewForm_Load(object sender, EventArgs e)
		{
			var environment = await GetEnvironment();

			// CoreWebView2 is null until this completes, so the host object can only be added
			// afterwards. Adding it before Source is set lets the page's scripts reach it.
			await WebViewControl.EnsureCoreWebView2Async(environment);

			if (_scriptingObject != null)
			{
				WebViewControl.CoreWebView2.AddHostObjectToScript(_name, _scriptingObject);
				// Because RequestClose is a property, += reads the delegate, adds the handler and
				// writes the result back.
				_scriptingObject.RequestClose += RequestClose_Handler;
			}

			this.WebViewControl.Dock = DockStyle.Fill;
			WebViewControl.Source = new Uri(_url);
		}

		private Task<CoreWebView2Environment> GetEnvironment()
		{
			string userDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\ZalsaLix";

			if (InTesting)
            {
				var options = new CoreWebView2EnvironmentOptions
				{
					AdditionalBrowserArguments = "--remote-debugging-port=9222",
				};

				return CoreWebView2Environment.CreateAsync(null, userDataFolder, options);
			}

			return CoreWebView2Environment.CreateAsync(null, userDataFolder);
		}

		private void RequestClose_Handler()
		{
			this.Close();
		}

		#region Windows Form Designer generated code
		private System.ComponentModel.IContainer components;
		private Microsoft.Web.WebView2.WinForms.WebView2 WebViewControl;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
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
	}
}
