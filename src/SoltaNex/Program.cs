/*
 * Entry point that hands one WhatsAppService instance to the Windows service controller through
 * ServiceBase.Run.
 */
using System.ServiceProcess;

namespace SoltaNex
{
    static class Program
    {
        static void Main()
        {
            ServiceBase[] ServicesToRun = new ServiceBase[]
            {
                new WhatsAppService(),
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
