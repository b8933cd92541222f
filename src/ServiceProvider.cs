namespace Zalvalin.Basics
{
    #region using directives

    using System.ServiceProcess;

    #endregion

    public class ServiceProvider
    {
        /// <summary>
        /// Gibt an, ob ein Dienst ausgeführt wird
        /// </summary>
        /// <param name="serviceName">Dienst-Name</param>
        /// <returns>true, falls der Dienst ausgeführt wird, andernfalls false</returns>
        public static bool IsRunning(string serviceName)
        {
            try
            {
                ServiceController[] services = ServiceController.GetServices();
                foreach (ServiceController sc in services)
                {
                    if (Zeichen.Eq(sc.ServiceName, serviceName))
                    {
                        // Any state other than Stopped counts, including StartPending, Paused and
                        // StopPending.
                        if (sc.Status != ServiceControllerStatus.Stopped) { 
                            return true;
                        }
                        // Only the first matching service decides; enumeration errors are
                        // swallowed and give false.
                        break;
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Gibt den einem Servicenamen zugeordneten Dienst zurück
        /// </summary>
        /// <param name="serviceName">Servicename</param>
        /// <returns>ServiceController</returns>
        public static ServiceController GetService(string serviceName)
        {
            try
            {
                ServiceController[] services = ServiceController.GetServices();
                foreach (ServiceController sc in services)
                {
                    if (Zeichen.Eq(sc.ServiceName, serviceName))
                    {
                        // The caller receives the controller and disposes it; null means not found
                        // or enumeration failed.
                        return sc;
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Ermittelt, ob der Dienst mit dem angegebenen Servicenamen existiert
        /// </summary>
        /// <param name="serviceName">Servicename</param>
        /// <returns>true, falls der Dienst existiert</returns>
        public static bool ServiceExists(string serviceName)
        {
            return GetService(serviceName) != null;
        }
        /// <summary>
        /// Startet einen Dienst
        /// </summary>
        /// <param name="serviceName">Servicename</param>
        /// <returns>Rückgabe: true, falls er gestartet wurd, false andernfalls</returns>
        public static bool StartService(string serviceName)
        {
            ServiceController sc = GetService(serviceName);
            if (sc != null)
            {
                // Starts only from Stopped and does not wait; true means the service was found,
                // not that it is running.
                if(sc.Status == ServiceControllerStatus.Stopped) sc.Start();
                sc.Dispose();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Stoppt einen Dienst
        /// </summary>
        /// <param name="serviceName">Servicename</param>
        /// <returns>Rückgabe: true, falls er gestoppt wurde, false andernfalls</returns>
        public static bool StopService(string serviceName)
        {
            ServiceController sc = GetService(serviceName);
            if (sc != null)
            {
                // Issues Stop without waiting; true means the service was found.
                if(sc.Status != ServiceControllerStatus.Stopped) sc.Stop();
                sc.Dispose();
                return true;
            }
            return false;
        }
    }
}
