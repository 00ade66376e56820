using System.ServiceProcess;

[assembly: log4net.Config.XmlConfigurator]

namespace AvantageWindowsService {
    static class Program {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main() {
            ServiceBase[] ServicesToRun;

            ServicesToRun = new ServiceBase[] {
                new Service()
            };

            // Blocks until every service stops, and works only when the service control manager
            // launches the process.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
