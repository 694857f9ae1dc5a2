/*
 * WCF service contract exposing a single parameterless Ping operation.
 */
using System.ServiceModel;

namespace VelnoRa.Common.AppService
{
    [ServiceContract]
    public interface IVelnoRaAppService
    {
        [OperationContract]
        void Ping();
    }
}
