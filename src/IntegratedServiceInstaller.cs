/*
 * Installs and removes a Windows service for the running executable, driven by command-line
 * switches in InstallUninstall. Install first has CreateInstaller fill the public processInstaller
 * and serviceInstaller fields, then gives the service installer a context pointing at the current
 * executable and the process installer as parent before running it. Existence checks enumerate
 * installed services by exact name; the version string passed as strInstanz becomes part of the
 * display name.
 */
namespace Zalvalin.Basics
{
    #region using directives

    using System;
    using System.Reflection;
    using System.Collections;
    using System.Configuration.Install;
    using System.Collections.Specialized;
    using System.ServiceProcess;
    using System.IO;
    using Microsoft.Win32;

    #endregion


    /// <summary>
    /// Installer-Instanz für C#-Service.
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
    public class IntegratedServiceInstaller
    {
        #region Methods

        private InstallContext GetInstallContext()
        {
            // A default context is returned when the process path is empty.
            InstallContext ctx = new InstallContext();

            string filepath =
                System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;

            if (filepath != null && filepath.Length > 0)
            {
                FileInfo fi = new FileInfo(filepath);
                
                // The /assemblypath option points the installer at the current executable, and the
                // log goes beside it, e.g. app.exe gets app.exe.install.log.
                string config = string.Format(
                    "/assemblypath={0}", fi.FullName
                );
                
                string[] options = { config };
                ctx = new InstallContext(filepath + ".install.log", options);
            }
            return ctx;
        }

        public void CreateInstaller(
            string servicename,string DisplayName, string Description,
            string strInstanz,
            ServiceAccount Account,ServiceStartMode StartMode)
        {
            // Both installers are kept in fields because Install uses them right after this call.
            processInstaller = new ServiceProcessInstaller();
            
            processInstaller.Account =Account;
            processInstaller.Username=null;
            processInstaller.Password=null;

            serviceInstaller = new ServiceInstaller();
            serviceInstaller.ServiceName = servicename;
            serviceInstaller.DisplayName = string.Format("{0} - {1}", DisplayName, strInstanz);
            serviceInstaller.Description = Description;
            serviceInstaller.StartType = StartMode;

        }

        public void Install(
            string servicename, string DisplayName, string Description, string strInstanz,
            ServiceAccount Account, ServiceStartMode StartMode, string strServiceParameter)
        {
            // Derzeit keine Service-Parameter mehr möglich...

            CreateInstaller(servicename, DisplayName, Description, strInstanz, Account, StartMode);
            serviceInstaller.Context = GetInstallContext();
            // The parent ServiceProcessInstaller supplies the account the service is registered
            // under.
            serviceInstaller.Parent = processInstaller;
            IDictionary state = new ListDictionary();
            serviceInstaller.Install(state);

            using (RegistryKey regSckey =
                    Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + servicename, true)
            )
            {
                try 
                {
                    // ImagePath is read and written back as is; a missing key, which leaves
                    // regSckey null, or any registry error is only printed to the console.
                    Object sPath = regSckey.GetValue("ImagePath");
                    regSckey.SetValue("ImagePath", sPath);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }   
        }

        public void Uninstall(string servicename, string strInstanz)
        {
            ServiceInstaller service = new ServiceInstaller();
            service.Context = GetInstallContext();
            service.ServiceName = servicename;
            service.Uninstall(null);
        }

        public bool Exists(string servicename, string strInstanz)
        {           
            ServiceController[] services = ServiceController.GetServices();
            foreach (ServiceController s in services)
            {
                // Case-sensitive comparison against each installed service's name.
                if (s.ServiceName == servicename)
                {
                    return true;//Der Dienstename ist vergeben
                }
            }
            return false;
        }
        
        public ServiceController GetServiceController(string servicename, string strInstanz)
        {
            
            // Throws rather than returning null when no service has that name.
            if (Exists(servicename, strInstanz))
            {
                return new ServiceController(servicename);
            }
            else
            {
                throw new Exception("Der Dienst [" + servicename + "] ist nicht installiert");
            }
        }

        public static bool InstallUninstall(
            string servicename, string serviceDisplay, 
            string serviceBeschreibung, string[] args)
        {
            bool result = false;
            // The executing assembly's version serves as the instance label in the usage text and
            // display name.
            string strInstanz = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                
            string[] usage = 
            { 
                "", 
                servicename + " - " + strInstanz + " - (c) 2016 Zalvalin Software",
                "~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~",
                "", 
                "Parameter:",                                     
                " -install    - Installiert das Programm als Windows-Dienst",
                " -uninstall  - Deinstalliert den Windows Dienst",
                " -test       - Führt den Inhalt dieses Dienstes",
                " -?          - Hilfe", "",
                "Einstellungen werden erst neu geladen wenn der Dienst neu gestartet wird."
            };
            
            // Switches run in order, so -uninstall -install removes and then reinstalls; unknown
            // arguments are skipped.
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "-install")
                {
                    IntegratedServiceInstaller mgr = new IntegratedServiceInstaller();	//Die Installations-Instanz
                    if (!mgr.Exists(servicename, strInstanz))
                    {
                        Console.Out.WriteLine("");
                        // New services run as LocalSystem and must be started manually.
                        mgr.Install(
                            servicename, serviceDisplay,
                            serviceBeschreibung, strInstanz,
                            ServiceAccount.LocalSystem,
                            ServiceStartMode.Manual, ""
                        );
                        Console.Out.WriteLine("Der Dienst wurde installiert.");
                    }
                    else
                    {
                        Console.Out.WriteLine("Der Dienst ist bereits intalliert.");
                    }
                    // Counts as handled even when the service was already installed.
                    result = true;
                }
                else if (args[i] == "-uninstall")
                {
                    Console.Out.WriteLine("");
                    IntegratedServiceInstaller mgr = new IntegratedServiceInstaller();	//Die Installations-Instanz
                    if (mgr.Exists(servicename, strInstanz))
                    {
                        ServiceController ss = new ServiceController(servicename);
                        // A running or paused service is stopped first; WaitForStatus blocks
                        // without timeout until it reports Stopped.
                        if (ss.Status == ServiceControllerStatus.Running ||
                            ss.Status == ServiceControllerStatus.Paused)
                        {
                            Console.Out.WriteLine("Dienst wird gestoppt.");
                            ss.Stop();
                            ss.WaitForStatus(ServiceControllerStatus.Stopped);
                        }
                        ss.Dispose();
                        // Uninstall builds its own ServiceInstaller from the name and a fresh
                        // context, so this instance's fields are not needed.
                        mgr.Uninstall(servicename, strInstanz);
                        Console.Out.WriteLine("Dienst wurde deinstalliert.");
                    }
                    else
                    {
                        Console.Out.WriteLine("Der Dienst ist nicht installiert.");

                    }
                    result = true;
                }
                else if (args[i] == "-?")
                {
                    foreach (string use in usage) { Console.Out.WriteLine(use); }
                    
                    result = true;
                }
            }
            // False when none of -install, -uninstall or -? was given.
            return result;
        }
        #endregion

        /// <summary>
        /// Set by CreateInstaller; null until then.
        /// </summary>
        public ServiceProcessInstaller processInstaller = null;
        public ServiceInstaller serviceInstaller = null;
    }
}
