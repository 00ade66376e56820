/*
 * Hosts the client as a Windows service. OnStart creates a fresh AvantageClient and runs its
 * startPolling on a separate thread, so the start callback returns without waiting for polling.
 * OnStop calls the client's stop. Failures in either callback are logged and rethrown.
 */
using System;
using System.ComponentModel;
using System.ServiceProcess;
using log4net;
using System.Threading;
using Avantage;

namespace AvantageWindowsService {
    public class Service : ServiceBase {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(Service));
        private AvantageClient avantageClient;
        private IContainer components = null;
        
        public Service() {
            InitializeComponent();
        }

        protected override void OnStart(string[] args) {
            try {
                this.avantageClient = new AvantageClient();
                // A new Thread is a foreground thread by default, so polling keeps the process
                // alive until stop ends it.
                System.Threading.Thread workerThread = new System.Threading.Thread(this.avantageClient.startPolling);
                workerThread.Start();
            } catch(Exception e) {
                LOG.Error("Problem start service", e);
                throw;
            }
            
        }

        protected override void OnStop() {
            try {
                // avantageClient is assigned only in OnStart.
                this.avantageClient.stop();
            } catch (Exception e) {
                LOG.Error("Error calling onStop", e);
                throw;
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }
    }
}
