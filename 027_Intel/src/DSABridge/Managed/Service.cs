using System;
using System.ServiceProcess;

namespace DSABridge.Managed
{
    public class Service
    {
        /// <summary>
        /// Gets the service status.
        /// </summary>
        /// <param name="isInstalled">true if installed.</param>
        /// <param name="isRunning">true if running.</param>
        public void GetServiceStatus(out bool isInstalled, out bool isRunning)
        {
            // Both start false, so an unexpected failure reports the service as not installed.
            isInstalled = false;
            isRunning = false;

            try
            {
                // Constructing the controller or reading Status throws when no service has this
                // name, which leaves both flags false.
                var controller = new ServiceController(Config.ServiceName);
                switch (controller.Status)
                {
                    case ServiceControllerStatus.Running:
                        isRunning = true;
                        break;

                    default:
                        // Service is not responsive, probably in a ~STOP state #DSA-343
                        break;
                }

                // Reached only if reading Status did not throw, so a stopped or pending service
                // still counts as installed.
                isInstalled = true;
            }
            catch (NotImplementedException)
            {
                // No service controller here (Mono): the service is there and running when its REST port answers ping.
                isInstalled = isRunning = new RestClient().ServicePort.HasValue;
            }
            catch
            {
                // ignored
            }
        }
    }
}
