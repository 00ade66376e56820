/*
 * Runs the Windows service end to end against one StubServer that acts as both the source and the
 * sync server, and checks that the installer uses the client's service-name constant. The sync
 * assertions hold only when the service's AvantageUrl and SyncUrl lead to the stub's /avantage and
 * /sync paths.
 */
using System.Linq;
using System.Net;
using System.ServiceProcess;
using System.Threading;
using Avantage;
using AvantageWindowsService;
using Stubs;
using Xunit;

namespace Tests {
    public class ServiceTests {
        private const string STUB = "http://localhost:8091/";

        /// <summary>
        /// OnStart and OnStop are protected, so this subclass exposes them to the test.
        /// </summary>
        private class StartableService : Service {
            public void RunStart() {
                this.OnStart(new string[0]);
            }

            public void RunStop() {
                this.OnStop();
            }
        }

        [Fact]
        public void EachBodyPostedAtTheSourceReachesTheSyncServerUntilTheServiceStops() {
            StubServer stub = new StubServer(STUB);
            StartableService service = new StartableService();
            try {
                service.RunStart();
                using (WebClient client = new WebClient()) {
                    client.UploadString(STUB + "avantage", "first");
                    Assert.Equal("first", WaitForSync(client, "first"));
                    client.UploadString(STUB + "avantage", "second");
                    Assert.Equal("second", WaitForSync(client, "second"));
                    service.RunStop();
                    client.UploadString(STUB + "avantage", "third");
                    // Three seconds leaves room for further passes, and the check below shows that
                    // "third" was never relayed after stop.
                    Thread.Sleep(3000);
                    Assert.Equal("second", client.DownloadString(STUB + "sync"));
                }
            } finally {
                // Stops the service and the listener even when an assertion fails partway.
                service.RunStop();
                stub.Stop();
            }
        }

        [Fact]
        public void InstallerRegistersTheServiceThatItStopsAndStarts() {
            ServiceInstaller installer = new ProjectInstaller().Installers.OfType<ServiceInstaller>().Single();
            Assert.Equal(AvantageClient.PLIVE_SYNC_SERVICE_NAME, installer.ServiceName);
        }

        /// <summary>Reads the sync server until it holds the expected body, for five polls at most.</summary>
        private static string WaitForSync(WebClient client, string expected) {
            string synced = null;
            // Makes up to 50 reads 100 ms apart, about five seconds in all. On timeout it returns
            // the last body read, or null, so the caller's assertion reports it.
            for (int i = 0; i < 50 && synced != expected; i++) {
                Thread.Sleep(100);
                try {
                    synced = client.DownloadString(STUB + "sync");
                } catch (WebException) {
                    // 404 until the first pass has synced a body
                }
            }
            return synced;
        }
    }
}
