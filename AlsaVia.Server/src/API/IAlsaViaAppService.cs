/*
 * WCF service contract adding launcher start and application close operations to the shared
 * app-service contract.
 */
using VelnoRa.Common.AppService;
using System.ServiceModel;

namespace AlsaVia.Server.API
{
    [ServiceContract]
    public interface IAlsaViaAppService : IVelnoRaAppService
    {
        [OperationContract]
        void StartLauncher();

        [OperationContract]
        void Close();
    }
}
