/*
 * Installs the update service to run as LocalSystem and to start automatically, delayed after
 * boot. Once the install is committed, it asks WindowsServiceHelper to set the service's recovery
 * options and writes the outcome to the install log.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using VelnoRa.Common.ServiceProcess;

namespace VelnoRa.Updater
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components;

        private ServiceProcessInstaller serviceProcessInstaller;

        private ServiceInstaller serviceInstaller;

        public ProjectInstaller()
        {
            this.InitializeComponent();
        }

        private void OnServiceProcessInstallerCommitted(object sender, InstallEventArgs e)
        {
            // When Context is null the outcome is not logged; the exit code is shown only on
            // failure.
            Context?.LogMessage(WindowsServiceHelper.TrySetRecoveryOptions(serviceInstaller?.ServiceName, out var exitCode)
                ? "Successfully set recovery options"
                : $"Failed to set recovery options, exit code: {exitCode}");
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
            this.serviceProcessInstaller = new ServiceProcessInstaller();
            this.serviceInstaller = new ServiceInstaller();
            // serviceProcessInstaller
            this.serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
            this.serviceProcessInstaller.Password = null;
            this.serviceProcessInstaller.Username = null;
            this.serviceProcessInstaller.Committed += OnServiceProcessInstallerCommitted;
            // serviceInstaller
            this.serviceInstaller.DelayedAutoStart = true;
            this.serviceInstaller.Description = "Updates VelnoRa products.";
            this.serviceInstaller.DisplayName = "VelnoRa Updates Service";
            this.serviceInstaller.ServiceName = "VelnoRaUpdateService";
            this.serviceInstaller.StartType = ServiceStartMode.Automatic;
            // ProjectInstaller
            this.Installers.AddRange(new Installer[] {
            this.serviceProcessInstaller,
            this.serviceInstaller});
        }
    }
}
