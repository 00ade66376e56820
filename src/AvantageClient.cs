/*
 * Relays bytes from one URL to another in a blocking loop; stop sets a shared ManualResetEvent
 * that both cuts the wait between passes short and ends the loop.
 */
using System;
using System.Configuration;
using System.Net;
using System.Threading;
using log4net;

namespace Avantage {
    /// <summary>
    /// Downloads the data at AvantageUrl and posts them unchanged to the sync server at SyncUrl,
    /// once every PollingIntervalSeconds (the service's appSettings), until stop is called.
    /// </summary>
    public class AvantageClient {
        public const string PLIVE_SYNC_SERVICE_NAME = "AlviLix - Avantage Agent";
        private static readonly ILog LOG = LogManager.GetLogger(typeof(AvantageClient));
        private readonly string avantageUrl;
        private readonly string syncUrl;
        private readonly TimeSpan interval;
        private readonly ManualResetEvent stopped = new ManualResetEvent(false);

        public AvantageClient() {
            this.avantageUrl = ConfigurationManager.AppSettings["AvantageUrl"];
            this.syncUrl = ConfigurationManager.AppSettings["SyncUrl"];
            // int.Parse throws if the setting is missing or not a whole number, so a bad value
            // fails construction.
            this.interval = TimeSpan.FromSeconds(int.Parse(ConfigurationManager.AppSettings["PollingIntervalSeconds"]));
        }

        public void startPolling() {
            // The first pass runs at once, and WaitOne returns true only after stop; because the
            // event stays set, a later call makes one pass and returns.
            do {
                try {
                    using (WebClient client = new WebClient()) {
                        client.UploadData(this.syncUrl, client.DownloadData(this.avantageUrl));
                    }
                } catch (Exception e) {
                    LOG.Error("Problem syncing " + this.avantageUrl + " to " + this.syncUrl, e);
                }
            } while (!this.stopped.WaitOne(this.interval));
        }

        public void stop() {
            this.stopped.Set();
        }
    }
}
