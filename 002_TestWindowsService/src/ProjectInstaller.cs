/*
 * Registers the service with Windows at install time. It runs under the LocalSystem account and
 * starts automatically, under the same name that MyService sets as its ServiceName.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

[RunInstaller(true)]
public class ProjectInstaller : Installer
{
	public ProjectInstaller()
	{
		ServiceProcessInstaller serviceProcessInstaller = new ServiceProcessInstaller();
		serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
		ServiceInstaller serviceInstaller = new ServiceInstaller();
		serviceInstaller.ServiceName = "SendSMS daemon";
		serviceInstaller.StartType = ServiceStartMode.Automatic;
		Installers.AddRange(new Installer[] {serviceProcessInstaller, serviceInstaller});
	}
}
