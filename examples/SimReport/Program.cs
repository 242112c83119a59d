using System;
using DALSARA.Deployment.SimConfigurations;

namespace SimReport
{
    /// <summary>
    /// Detects the installed simulators and prints each one's diagnostic report.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            var simulators = new SimConfigurationCollection();
            foreach (SimConfiguration simulator in new SimConfiguration[] { simulators.FsxConfig, simulators.FsxSEConfig, simulators.P3dv3Config, simulators.P3dv4Config, simulators.P3dv5Config })
            {
                Console.WriteLine(simulator.ToString());
            }
        }
    }
}
