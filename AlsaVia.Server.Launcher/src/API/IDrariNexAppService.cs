/*
 * Declares the service contract that clients call to launch an app or close the launcher.
 */
using VelnoRa.Common.AppService;
using System.ServiceModel;

namespace AlsaVia.Server.Launcher.API
{
	/// <summary>
	/// Launchers service.
	/// </summary>
	[ServiceContract]
	public interface IDrariNexAppService : IVelnoRaAppService
	{
		[OperationContract]
		void LaunchApp(string appPath);

		[OperationContract]
		void Close();
	}
}
