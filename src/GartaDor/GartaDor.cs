using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using Microsoft.VisualBasic;

namespace GartaDor
{
    /// <summary>
    /// Service host. The actual work runs in Startup.StartGartaDorWorkerThread.
    /// </summary>
    public class GartaDor : ServiceBase
    {
        private System.ComponentModel.IContainer components;

        public GartaDor()
        {
            InitializeComponent();
            mddefaults.initDebugEventlog();


        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components != null)
                    components.Dispose();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        protected override void OnStart(string[] args)
        {

            try
            {

                // The worker is queued so OnStart returns at once. Blocking here would exceed the
                // service control manager's start timeout. Exceptions inside the worker are not
                // caught by this block.
                ThreadPool.QueueUserWorkItem(a => Startup.StartGartaDorWorkerThread());
            }
            catch (Exception e)
            {
                EventLog.WriteEntry("GartaDor", "OnStart Error " + e.Message, EventLogEntryType.Error, 101);
            }

        }

        protected override void OnStop()
        {

            try
            {

            }
            catch (Exception e)
            {
            }

        }

        [System.Diagnostics.DebuggerNonUserCode()]
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "GartaDor";
        }

        System.Threading.Thread t;
        /// <summary>
        /// Interactive runs handle -i and -u case-insensitively, and any other argument only prints
        /// usage. With no argument, usage is printed and the worker then runs on the console
        /// thread. Non-interactive runs hand the service to the service manager, which calls OnStart.
        /// </summary>
        [MTAThread]
        [System.Diagnostics.DebuggerNonUserCode()]
        public static void Main()
        {
            try
            {
                if ((System.Environment.UserInteractive))
                {
                    if ((System.Environment.GetCommandLineArgs().Count() > 1))
                    {
                        // Only the first argument is read; any further arguments are ignored.
                        String cmdType = System.Environment.GetCommandLineArgs()[1];
                        switch (Strings.LCase(cmdType))
                        {
                            case "-i":
                                {
                                    if ((InstallService("GartaDor")))
                                    {
                                        Console.WriteLine("GartaDor Installed as a Service");
                                    }
                                    else
                                    {
                                        Console.WriteLine("Could not GartaDor Installed as a Service");
                                    }
                                    break;
                                }

                            case "-u":
                                {
                                    if ((IsInstalled("GartaDor")))
                                    {
                                        if ((UninstallService("GartaDor")))
                                        {
                                            Console.WriteLine("GartaDor Uninstalled");
                                        }
                                        else
                                        {
                                            Console.WriteLine("Could not Uninstall GartaDor");
                                        }
                                    }
                                    else
                                    {
                                        Console.WriteLine("Could not Uninstall GartaDor, service not installed");
                                    }
                                    break;
                                }

                            default:
                                {
                                    ShowConsoleOutput();
                                    break;
                                }

                        }

                    }
                    else
                    {
                        ShowConsoleOutput();
                        Startup.StartGartaDorWorkerThread();
                    }
                }
                else
                {
                    ServiceBase.Run(new GartaDor());
                }
            }
            catch (Exception e)
            {
                // Event id 102 marks failures in Main; OnStart uses 101, and uninstall uses 301
                // and 302.
                EventLog.WriteEntry("GartaDor", "Error in Main " + e.Message, EventLogEntryType.Error, 102);
            }

        }

        public static void ShowConsoleOutput()

        {
            try
            {

                Console.WriteLine("Evtelin Network Agent");
                Console.WriteLine("GartaDor -i : Install Service");
                Console.WriteLine("GartaDor -u : UnInstall Service");
                if ((IsInstalled("GartaDor")))
                {
                    Console.WriteLine("Evtelin Network Agent, already installed !");
                }
                else
                {
                    Console.WriteLine("Evtelin Network Agent, is not installed !");
                }

            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Returns true without reinstalling when the service already exists. Install, Commit and
        /// Rollback share one state dictionary, so Rollback can undo the steps Install completed.
        /// An install failure returns false, while errors outside that block surface as
        /// ArgumentException.
        /// </summary>
        public static bool InstallService(String ServiceName)
        {
            try
            {
                if ((IsInstalled(ServiceName)))
                {
                    return true;
                }

                using (AssemblyInstaller Installer = GetInstaller())
                {
                    System.Collections.IDictionary state = new Hashtable();
                    try
                    {
                        Installer.Install(state);
                        Installer.Commit(state);
                        return true;
                    }
                    catch (Exception e)
                    {
                        try
                        {
                            Installer.Rollback(state);
                            return false;
                        }
                        catch (Exception ex)
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new System.ArgumentException("Exception Occured in InstallService");
            }
        }


        /// <summary>
        /// Returns false when the service is not installed. An uninstall failure is logged and then
        /// rethrown as ArgumentException, whereas InstallService returns false for an install
        /// failure.
        /// </summary>
        public static bool UninstallService(string ServiceName)
        {
            try
            {
                if ((IsInstalled(ServiceName) == false))
                {
                    return false;
                }

                using (AssemblyInstaller Installer = GetInstaller())
                {
                    System.Collections.IDictionary state = new Hashtable();
                    try
                    {
                        Installer.Uninstall(state);
                        return true;
                    }
                    catch (Exception e)
                    {
                        EventLog.WriteEntry("GartaDor", "Uninstall Services Failed " + e.Message, EventLogEntryType.Error, 301);

                        throw;
                    }
                }
            }
            catch (Exception e)
            {
                EventLog.WriteEntry("GartaDor", "Uninstall Services Failed - Main" + e.Message, EventLogEntryType.Error, 302);

                throw new System.ArgumentException("Exception Occured in UninstallService");
            }

        }

        public static AssemblyInstaller GetInstaller()
        {
            try
            {
                // There is no command line, so the installer runs with no extra options.
                // UseNewContext makes each call create a fresh install context.
                AssemblyInstaller installer = new AssemblyInstaller(typeof(GartaDor).Assembly, null);
                installer.UseNewContext = true;
                return installer;
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine("");
                return null;
            }
        }

        /// <summary>
        /// Returns false when the service is missing or its status cannot be read.
        /// </summary>
        public static bool IsRunning(String ServiceName)
        {
            try
            {
                using (System.ServiceProcess.ServiceController controller = new System.ServiceProcess.ServiceController(ServiceName))
                {
                    if ((IsInstalled(ServiceName) == false))
                        return false;
                    return (controller.Status == ServiceControllerStatus.Running);
                }
            }
            catch (Exception e)
            {
                return false;
            }
        }


        /// <summary>
        /// Constructing a ServiceController does not contact the service manager; reading Status
        /// does, and it throws for an unknown name. A readable status is therefore taken to mean
        /// the service is installed.
        /// </summary>
        public static bool IsInstalled(String ServiceName)
        {
            try
            {
                using (System.ServiceProcess.ServiceController controller = new System.ServiceProcess.ServiceController(ServiceName))
                {
                    try
                    {
                        ServiceControllerStatus status = controller.Status;
                    }
                    catch (Exception e)
                    {
                        return false;
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                return false;
            }
        }


        /// <summary>
        /// Does nothing when the service is not installed. Waits up to 10 seconds for Stopped. A
        /// timeout or any other error surfaces as ArgumentException.
        /// </summary>
        public static void StopWindowsService(string ServiceName)
        {
            try
            {
                if ((IsInstalled(ServiceName) == false))
                {
                    return;
                }
                using (System.ServiceProcess.ServiceController service = new System.ServiceProcess.ServiceController(ServiceName))
                {
                    try
                    {
                        if ((service.Status == ServiceControllerStatus.Stopped))
                        {
                        }
                        else
                        {
                            service.Stop();
                            service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(10));
                        }
                    }
                    catch (Exception e)
                    {
                        throw;
                    }
                }
            }
            catch (Exception e)
            {
                throw new System.ArgumentException("Exception Occured in StopWindowsService");
            }
        }

        /// <summary>
        /// Does nothing when the service is not installed. Waits up to 10 seconds for Running. A
        /// timeout or any other error surfaces as ArgumentException.
        /// </summary>
        public static void StartWindowsService(string ServiceName)
        {
            try
            {
                if ((IsInstalled(ServiceName) == false))
                {
                    return;
                }

                using (System.ServiceProcess.ServiceController service = new System.ServiceProcess.ServiceController(ServiceName))
                {
                    try
                    {
                        if ((service.Status == ServiceControllerStatus.Running))
                        {
                        }
                        else
                        {
                            service.Start();
                            service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10));
                        }
                    }
                    catch (Exception e)
                    {
                        throw;
                    }
                }
            }

            catch (Exception e)
            {
                throw new System.ArgumentException("Exception Occured in StartWindowsService");
            }

        }

        /// <summary>
        /// Checks installation by listing every service and matching the name GartaDor with a
        /// case-sensitive ordinal comparison.
        /// </summary>
        private bool IsServiceInstalled()
        {
            try
            {
                System.ServiceProcess.ServiceController[] services = System.ServiceProcess.ServiceController.GetServices();
                var service = getServiceByName(services, "GartaDor");
                if ((service is object))
                    return true;

                return false;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        private System.ServiceProcess.ServiceController getServiceByName(System.ServiceProcess.ServiceController[] Services, string ServiceName)
        {
            try
            {
                foreach (System.ServiceProcess.ServiceController service in Services)
                {
                    if (string.CompareOrdinal(service.ServiceName, ServiceName) == 0)
                    {
                        return service;
                    }
                }
                return null;
            }
            catch (Exception e)
            {
                return null;
            }
        }
    }
}
