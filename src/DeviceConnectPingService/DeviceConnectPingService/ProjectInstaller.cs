/*
 * Registers this program as an automatically starting Windows service that runs under LocalSystem.
 * Once the install has finished, it sets the service's interactive flag in the registry and starts
 * the service at once, without waiting for a reboot.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Management;

namespace DeviceConnectPingService
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private System.ComponentModel.IContainer components;
        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
        private System.ServiceProcess.ServiceInstaller serviceInstaller1;

        public ProjectInstaller()
        {
            // The project installer raises AfterInstall only after the child installers have run,
            // so the service's registry key exists by the time the handler opens it.
            AfterInstall += new System.Configuration.Install.InstallEventHandler(this.serviceInstaller1_AfterInstall);
            this.Installers.Add(new System.ServiceProcess.ServiceInstaller
            {
                ServiceName = "PingService_Pellavel",
                DisplayName = "PingService_Pellavel",
                StartType = System.ServiceProcess.ServiceStartMode.Automatic 
            });
            // With LocalSystem the Username and Password are not used, so the installer asks for
            // no account.
            this.Installers.Add(new System.ServiceProcess.ServiceProcessInstaller
            {
                Account = System.ServiceProcess.ServiceAccount.LocalSystem,
                Password = null,
                Username = null
            });
        }

        private void serviceInstaller1_AfterInstall(object sender, System.Configuration.Install.InstallEventArgs e)
        {
            using (System.ServiceProcess.ServiceController sc = new System.ServiceProcess.ServiceController("PingService_Pellavel"))
            {
                // If the key or its Type value is absent, the flag step is skipped and the service
                // is still started.
                using (var service = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\" + "PingService_Pellavel", true) )
                {
                   if (service != null)
                   {
                        if (service.GetValue("Type") != null)
                        {
                            // ORs in 0x100, the Windows interactive-service flag, and keeps the
                            // existing type bits: a Type of 0x10 becomes 0x110. The cast expects
                            // Type to be stored as a DWORD.
                            service.SetValue("Type", (int)service.GetValue("Type") | 0x00000100);
                        }
                   }
              }
                // Nothing here catches an exception from Start, so it propagates out of the
                // install handler.
                sc.Start();
            }
        }

        private void serviceInstaller1_Committed(object sender, System.Configuration.Install.InstallEventArgs e)
        {
            ConnectionOptions connection = new ConnectionOptions();
            connection.Impersonation = System.Management.ImpersonationLevel.Impersonate;
            ManagementScope scope = new ManagementScope("root\\CIMV2", connection);
            scope.Connect();
            ManagementObject wmiService = new ManagementObject("Win32_Service.Name='" + serviceInstaller1.ServiceName + "'");
            ManagementBaseObject inParam = wmiService.GetMethodParameters("Change");
            inParam["DesktopInteract"] = true;
            wmiService.InvokeMethod("Change", inParam, null);
        }

        private void serviceProcessInstaller1_AfterInstall(object sender, System.Configuration.Install.InstallEventArgs e)
        {

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
            this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalService;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            this.serviceInstaller1.ServiceName = "Service1";
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller1,
            this.serviceInstaller1});
        }
    }
}
