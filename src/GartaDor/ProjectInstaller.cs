using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace GartaDor
{
    /// <summary>
    /// RunInstaller(true) lets the AssemblyInstaller in GetInstaller find this class. Without it,
    /// installing registers no service.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private System.ComponentModel.IContainer components;
        internal ServiceProcessInstaller ServiceProcessInstaller1;
        internal ServiceInstaller ServiceInstaller1;

        public ProjectInstaller() : base()
        {
            //This call is required by the Designer.
            InitializeComponent();
            //Add initialization code after the call to InitializeComponent
            this.Disposed += ProjectInstaller_Disposed;
        }

        private void ProjectInstaller_Disposed(object sender, EventArgs e)
        {
        }


        //Installer overrides Dispose to clean up the component list.
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components != null)
                    components.Dispose();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Registers the service under the name GartaDor, running as LocalSystem and starting
        /// automatically. That name must match the one GartaDor.cs passes to its install and status
        /// checks.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            this.ServiceProcessInstaller1 = new ServiceProcessInstaller();
            this.ServiceInstaller1 = new ServiceInstaller();
            this.ServiceProcessInstaller1.Account = ServiceAccount.LocalSystem;
            this.ServiceProcessInstaller1.Password = null;
            this.ServiceProcessInstaller1.Username = null;
            this.ServiceInstaller1.Description = "Evtelin Network Agent";
            this.ServiceInstaller1.DisplayName = "Evtelin Network Agent";
            this.ServiceInstaller1.ServiceName = "GartaDor";
            this.ServiceInstaller1.StartType = ServiceStartMode.Automatic;
            this.ServiceInstaller1.AfterInstall += ServiceInstaller1_AfterInstall;
            this.Installers.AddRange(new Installer[] { this.ServiceProcessInstaller1, this.ServiceInstaller1 });
        }

        private void ServiceInstaller1_AfterInstall(object sender, InstallEventArgs e)
        {

        }
    }
}
