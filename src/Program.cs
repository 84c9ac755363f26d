using System;
using System.ServiceProcess;

namespace AldeFen
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            { new ServiceThread() };
            // Blocks until the service control manager stops every service in the array.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
