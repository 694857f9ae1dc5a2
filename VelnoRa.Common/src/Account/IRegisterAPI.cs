/*
 * Contract for the registration server client that RegisterAPI implements. LoginAsync is the only
 * call that takes no authToken; every other call sends the token to the server. The patient-data
 * calls form one exchange: GetPatientDataAsync fetches the data for a request id,
 * SendPatientDataAsync posts synced data for a client, and FinishPatientDataRequestAsync closes
 * the request, optionally with an error text. Only these three calls accept a cancellation token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace VelnoRa.Common.Account
{
    public interface IRegisterAPI
    {
        Task<LoginDetails> LoginAsync(string username, string password, string device);
        Task LogoutAsync(string authToken);
        Task<AccountCheckResult> CheckLicenceAsync(string authToken);

        Task<AccountInfo> GetAccountInfoAsync(string authToken);
        Task<AccountSettings> GetAccountSettingsAsync(string authToken, params string[] fields);
        Task<AccountSettings> UpdateAccountSettingsAsync(string authToken,
            AccountSettings settings, params string[] fields);

        Task<RegisterAPIResponse> SendMedicalHistoryAsync(string authToken, string medicalHistory);
        Task<RegisterAPIResponse> SendReferralsAsync(string authToken, string referrals);
        Task<RegisterAPIResponse> SendMedicalDataAsync(string authToken, string medicalData);
        Task<RegisterAPIResponse> SendAppointmentsAsync(string authToken,
            IReadOnlyCollection<Appointment> appointments);

        Task<string> GetPatientDataAsync(string authToken, string requestId, CancellationToken cancellationToken);
        Task SendPatientDataAsync(string authToken, string clientId, string patientData, CancellationToken cancellationToken);
        Task<RegisterAPIResponse> FinishPatientDataRequestAsync(string authToken, string requestId, string error, CancellationToken cancellationToken);
    }
}
