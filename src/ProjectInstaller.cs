/*
 * Registers the Windows service with the installer tools: it runs as LocalSystem with a delayed
 * automatic start. Before installing, it looks for an already-registered service whose name equals
 * AvantageClient.PLIVE_SYNC_SERVICE_NAME, then stops and uninstalls it. Each step is logged to the
 * Application event log. After the service installer finishes, it starts the service of that same
 * name.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.ServiceProcess;
using Avantage;

namespace AvantageWindowsService {
    /// <summary>
    /// RunInstaller(true) lets installer tools such as installutil find and instantiate this class.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer {
        private ServiceProcessInstaller serviceProcessInstaller;
        private ServiceInstaller serviceInstaller;
        private IContainer components = null;

        public ProjectInstaller() {
            InitializeComponent();
        }

        /// <summary>
        /// Runs after the nested service installer has registered the service. Start only sends the
        /// start request and does not wait for the Running state.
        /// </summary>
        private void serviceInstaller_AfterInstall(object sender, InstallEventArgs e) {
            using (ServiceController sc = new ServiceController(Avantage.AvantageClient.PLIVE_SYNC_SERVICE_NAME)) {
                sc.Start();
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The process installer is added before the service installer, so the account settings are
        /// in place when the service is registered. Username and Password stay null because
        /// LocalSystem needs no credentials.
        /// </summary>
        private void InitializeComponent() {
            this.serviceProcessInstaller = new ServiceProcessInstaller();
            this.serviceInstaller = new ServiceInstaller();
            
            // serviceProcessInstaller
            this.serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
            this.serviceProcessInstaller.Password = null;
            this.serviceProcessInstaller.Username = null;
            // serviceInstaller
            this.serviceInstaller.DelayedAutoStart = true;
            this.serviceInstaller.Description = "Service de synchronisation entre AlviLix et Avantage";
            this.serviceInstaller.DisplayName = "AlviLix - Avantage Agent";
            this.serviceInstaller.ServiceName = "AlviLix - Avantage Agent";
            this.serviceInstaller.ServicesDependedOn = new string[] {
                ""};
            this.serviceInstaller.StartType = ServiceStartMode.Automatic;
            this.serviceInstaller.AfterInstall += serviceInstaller_AfterInstall;
            // ProjectInstaller
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
                this.serviceProcessInstaller,
                this.serviceInstaller});
            this.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.ProjectInstaller_AfterInstall);
            this.BeforeInstall += new System.Configuration.Install.InstallEventHandler(this.ProjectInstaller_BeforeInstall);
            this.BeforeUninstall += new System.Configuration.Install.InstallEventHandler(this.ProjectInstaller_BeforeUninstall);
        }

        private void ProjectInstaller_AfterInstall(object sender, InstallEventArgs e) {
        
        }

        /// <summary>
        /// Passing true means any existing registration is removed before the new one is written.
        /// </summary>
        private void ProjectInstaller_BeforeInstall(object sender, InstallEventArgs e) {
            StopService(true);
        }

        private void ProjectInstaller_BeforeUninstall(object sender, InstallEventArgs e) {
        }

        /// <summary>
        /// Compares names exactly and case-sensitively, and stops at the first match. A service
        /// with CanStop false is not stopped but is still uninstalled. WaitForStatus has no
        /// timeout, so it blocks until the service stops. Failures are logged and swallowed, so the
        /// install continues.
        /// </summary>
        private void StopService(bool uninstall) {
                // Stops the AlviLix - Avantage service if it is running.
                foreach (ServiceController sc in ServiceController.GetServices())
                {
                    if (sc.ServiceName == Avantage.AvantageClient.PLIVE_SYNC_SERVICE_NAME)
                    {
                        CreateWindowsEventLog(EventLogEntryType.Information, "Stopping existing service");
                        try
                        {
                            if (sc.CanStop)
                            {
                                sc.Stop();
                                sc.WaitForStatus(ServiceControllerStatus.Stopped);
                            }
                        }
                        catch (Exception err)
                        {
                            CreateWindowsEventLog(EventLogEntryType.Error, "Unable to stopping existing service: " + err.ToString());
                        }

                        if (uninstall)
                        {
                            CreateWindowsEventLog(EventLogEntryType.Information, "Uninstalling existing service...");

                            try
                            {
                                ServiceInstaller installer = new ServiceInstaller();
                                // Sharing this installer's Context gives the nested uninstall the
                                // same install log and parameters.
                                installer.Context = this.Context;
                                installer.ServiceName = Avantage.AvantageClient.PLIVE_SYNC_SERVICE_NAME;
                                installer.Uninstall(null);
                            }
                            catch (Exception err)
                            {
                                CreateWindowsEventLog(EventLogEntryType.Error, "Unable to uninstall existing service: " + err.ToString());
                            }
                        }
                        break;
                    }
                }
        }

        /// <summary>
        /// The source is created on first use under the Application log, and every entry is written
        /// with event id 0.
        /// </summary>
        public static void CreateWindowsEventLog(EventLogEntryType type, string eventText) {
            string sLog = "Application";
            string sSource = "Avantage-ServiceInstaller";
            if (!EventLog.SourceExists(sSource))
                EventLog.CreateEventSource(sSource, sLog);
            EventLog.WriteEntry(sSource, eventText, type, 0);
        }
    }
}
