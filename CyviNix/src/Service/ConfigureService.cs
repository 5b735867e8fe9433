/*
 * Registers Service with Topshelf so the program installs and runs as an automatically starting
 * Windows service under LocalSystem, calling Start and Stop when the service starts and stops.
 */
using Topshelf;
using Topshelf.Logging;

namespace CyviNix.Service
{
	public class ConfigureService
	{
		internal static void Configure()
		{
			HostFactory.Run(configure =>
			{
				configure.Service<Service>(service =>
				{
					service.ConstructUsing(s => new Service());
					service.WhenStarted(s => s.Start());
					service.WhenStopped(s => s.Stop());
				});

				configure.RunAsLocalSystem();
				configure.StartAutomatically();

				configure.SetServiceName("CyviNix");
				configure.SetDisplayName("CyviNix");
				configure.SetDescription("Phishing Reporter Diagnostic Service");

			});
		}
	}
}
