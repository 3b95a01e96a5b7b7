/*
 * Installs the program as a Windows service through one process installer and one service
 * installer, both added to Installers so installutil applies them together.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace ixtevex.client
{
    /// <summary>
    /// Lets installutil find this installer and register the service under the name used by
    /// IXTEVEXClientService.
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private ServiceProcessInstaller IXTEVEXClientServiceProcessInstaller;
        private ServiceInstaller IXTEVEXClientServiceInstaller;
        private IContainer components = null;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.IXTEVEXClientServiceProcessInstaller = new ServiceProcessInstaller();
            this.IXTEVEXClientServiceInstaller = new ServiceInstaller();

            this.IXTEVEXClientServiceProcessInstaller.Account = ServiceAccount.LocalSystem;
            this.IXTEVEXClientServiceProcessInstaller.Password = null;
            this.IXTEVEXClientServiceProcessInstaller.Username = null;

            this.IXTEVEXClientServiceInstaller.Description = "Harborline Legal Client Portal IXTEVEX Relay";
            this.IXTEVEXClientServiceInstaller.DisplayName = "Harborline Legal Client Portal IXTEVEX Relay";
            this.IXTEVEXClientServiceInstaller.ServiceName = "IXTEVEXClientService";
            this.IXTEVEXClientServiceInstaller.StartType = ServiceStartMode.Automatic;

            this.Installers.AddRange(new Installer[] {
                this.IXTEVEXClientServiceProcessInstaller,
                this.IXTEVEXClientServiceInstaller});
        }
    }
}
