/*
 * Lets installer tooling install or remove the program as a Windows service, found through
 * RunInstaller(true). InitializeComponent sets the defaults: the LocalSystem account, automatic
 * start and a fixed service name. Install and Uninstall can then override that name from a
 * parameter.
 */
using System.ComponentModel;
using System.ServiceProcess;
using System.Configuration.Install;

namespace LorraTia.OAuth
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private ServiceProcessInstaller serviceProcessInstaller1;
        private ServiceInstaller serviceInstaller1;
        private IContainer components = null;
 
        public ProjectInstaller()
        {
            InitializeComponent();
        }
 
        public override void Install(System.Collections.IDictionary stateSaver)
        {
            RetrieveServiceName();
            base.Install(stateSaver);
        }
 
        public override void Uninstall(System.Collections.IDictionary savedState)
        {
            RetrieveServiceName();
            base.Uninstall(savedState);
        }
 
        private void RetrieveServiceName()
        {
            // A missing or empty servicename parameter keeps the defaults. The name must be set
            // before the base call and must match between install and uninstall, because the base
            // installer acts on ServiceName.
            string serviceName = Context.Parameters["servicename"];
            if (!string.IsNullOrEmpty(serviceName))
            {
                this.serviceInstaller1.ServiceName = serviceName;
				this.serviceInstaller1.DisplayName = serviceName;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new ServiceProcessInstaller();
            this.serviceInstaller1 = new ServiceInstaller();
            this.serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            this.serviceInstaller1.Description = "v1.3";
            this.serviceInstaller1.DisplayName = "LorraTia OAuth Server";
            this.serviceInstaller1.ServiceName = "LorraTiaOAuthServer";
            this.serviceInstaller1.StartType = ServiceStartMode.Automatic;
            this.Installers.AddRange(new Installer[]
            {
                this.serviceProcessInstaller1,
                this.serviceInstaller1
            });
        }
    }
}
