using System.ServiceProcess;


namespace DeviceConnectPingService
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // Blocks until stopped; the process must be started as a service.
            ServiceBase.Run(new Service1());
        }
    }
}
