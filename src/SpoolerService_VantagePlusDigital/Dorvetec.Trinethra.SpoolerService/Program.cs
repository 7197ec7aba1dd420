/*
 * Entry point that runs SpoolerService under the Windows service controller.
 */
using System.ServiceProcess;

namespace Dorvetec.Trinethra.SpoolerService
{
    static class Program
    {
        static void Main()
        {
            ServiceBase.Run(new SpoolerService());
        }
    }
}
