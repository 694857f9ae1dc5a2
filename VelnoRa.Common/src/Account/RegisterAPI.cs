/*
 * Client for the registration server's REST API. Each public method builds a request with
 * CreateRequest and runs it through ExecuteAsync, which calls ExecuteTaskAsync for logging and for
 * filling in missing responses, then compares the status code with the single code that endpoint
 * is expected to return. Every public method rethrows RegisterAPIException unchanged and wraps any
 * other exception in one with a method-specific message, so callers only see that one exception
 * type. The base URL comes from the release type unless it is passed to an internal constructor.
 * One rest client with one-minute timeouts is shared by all calls.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using VelnoRa.Common.Security;
using Newtonsoft.Json;
using NLog;
using RestSharp;
using RestSharp.Serialization;

namespace VelnoRa.Common.Account
{
    public sealed class RegisterAPI : IRegisterAPI
    {
        /// <summary>
        /// 60 * 1000 = 60,000 ms, one minute; CreateRestClient applies both values to the shared
        /// client, so they hold for every request.
        /// </summary>
        private const int RestClientTimeoutMilliseconds = 60 * 1000;
        private const int RestClientReadWriteTimeoutMilliseconds = 60 * 1000;

        /// <summary>
        /// Used only to prefix the resource in the log lines built by SerializeRequest, because the
        /// rest client already carries its own base URL.
        /// </summary>
        private readonly string apiServerUrl;
        private readonly ILogger log;
        private readonly IRestClient restClient;

        /// <summary>
        /// Resolves the server from ApplicationInfo.ReleaseType, so an unrecognised release type
        /// makes construction itself throw ConfigurationErrorsException.
        /// </summary>
        public RegisterAPI()
            : this(GetAPIServerUrl(), LogManager.GetLogger(nameof(RegisterAPI)))
        {
        }

        /// <summary>
        /// Builds the production rest client for the given URL; the three-argument overload lets
        /// any IRestClient be injected instead.
        /// </summary>
        internal RegisterAPI(string apiServerUrl, ILogger log)
            : this(apiServerUrl, CreateRestClient(apiServerUrl), log)
        {
        }

        /// <summary>
        /// All three dependencies are required, and a null one throws ArgumentNullException here
        /// rather than failing on the first request.
        /// </summary>
        internal RegisterAPI(string apiServerUrl, IRestClient restClient, ILogger log)
        {
            this.apiServerUrl = apiServerUrl ?? throw new ArgumentNullException(nameof(apiServerUrl));
            this.restClient = restClient ?? throw new ArgumentNullException(nameof(restClient));
            this.log = log ?? throw new ArgumentNullException(nameof(log));
        }

        public async Task<LoginDetails> LoginAsync(
            string username,
            string password,
            string device)
        {
            // These checks run before the try block, so empty credentials fail without any network
            // call. Both null and "" are rejected, while device may be null.
            if (String.IsNullOrEmpty(username))
            {
                throw new RegisterAPIException("Username cannot be empty.");
            }

            if (String.IsNullOrEmpty(password))
            {
                throw new RegisterAPIException("Password cannot be empty.");
            }

            try
            {
                // No auth token is passed, so CreateRequest adds no Authorization header. The
                // anonymous object is serialised with the property names username, password and
                // device.
                var request = CreateRequest("/api/auth/login/", Method.POST)
                    .AddJsonBody(new { username, password, device });

                return
                    await ExecuteAsync<LoginDetails>(request, HttpStatusCode.OK, CancellationToken.None)
                        .ConfigureAwait(false);
            }
            catch (RegisterAPIException)
            {
                // Errors already raised by ExecuteAsync keep the server's own message instead of
                // being wrapped in "Login failed."; every method below uses the same pattern.
                throw;
            }
            catch (Exception ex)
            {
                throw new RegisterAPIException("Login failed.", ex);
            }
        }

        public async Task LogoutAsync(string authToken)
        {
            try
            {
                var request = CreateRequest("/api/auth/logout/", Method.POST, authToken);

                // Logout must answer 204 No Content. Even with no body, ExecuteTaskAsync supplies
                // an empty RegisterAPIResponse, and the result is discarded.
                await ExecuteAsync<RegisterAPIResponse>(request, HttpStatusCode.NoContent, CancellationToken.None)
                    .ConfigureAwait(false);
            }
            catch (RegisterAPIException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new RegisterAPIException("Logout failed.", ex);
            }
        }

        public async Task<AccountCheckResult> CheckLicenceAsync(string authToken)
        {
            try
            {
                var request = CreateRequest("/api/accounts/check/", Method.GET, authToken);

                return
                    await ExecuteAsync<AccountCheckResult>(request, HttpStatusCode.OK, CancellationToken.None)
                        .ConfigureAwait(false);
            }
            catch (RegisterAPIException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new RegisterAPIException("Account licence check failed.", ex);
            }
        }

        public async Task<AccountInfo> GetAccountInfoAsync(string authToken)
        {
            try
            {
                var request = CreateRequest("/api/accounts/myprofile/", Method.GET, authToken);

                return
                    await ExecuteAsync<AccountInfo>(request, HttpStatusCode.OK, CancellationToken.None)
                        .ConfigureAwait(false);
            }
            catch (RegisterAPIException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new RegisterAPIException("Account info request failed.", ex);
            }
        }

        public async Task<AccountSettings> GetAccountSettingsAsync(string authToken, params string[] fields)
        {
            try
            {
                // The field names are joined with commas into the query string, so ("a", "b")
                // gives ?fields=a,b. With no fields, the query is ?fields= with an empty value.
                var request =
                    CreateRequest("/api/settings/mysettings/?fields=" + String.Join(",", fields), Method.GET, authToken);

                return
                    await ExecuteAsync<AccountSettings>(request, HttpStatusCode.OK, CancellationToken.None)
                        .ConfigureAwait(false);
            }
            catch (RegisterAPIException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new RegisterAPIException("Get account settings request failed.", ex);
            }
        }

        public async Task<AccountSettings> UpdateAccountSettingsAsync(string authToken,
            AccountSettings settings, params string[] fields)
        {
            try
            {
                // The settings object is serialised as the PATCH body with the same field list,
                // and the settings the server returns with a 200 answer become the result.
                var request =
                    CreateRequest("/api/settings/mysettings/?fields=" + String.Join(",", fields), Method.PATCH,
                            authToken)
                        .AddJsonBody(settings);

                return
                    await ExecuteAsync<AccountSettings>(request, HttpStatusCode.OK, CancellationToken.None)
                        .ConfigureAwait(false);
            }
            catch (RegisterAPIException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new RegisterAPIException("Update account settings request failed.", ex);
            }
        }

        public async Task<RegisterAPIResponse> SendMedicalHistoryAsync(
            string authToken,
            string medicalHistory)
        {
            try
            {
                // The history text goes as the raw request body under an unnamed RequestBody
                // parameter, so it is sent as given rather than serialised again as JSON.
                var request = CreateRequest("/api/documents/pats/", Method.POST, authToken)
                    .AddParameter(
                        name: "", value: medicalHistory, type: ParameterType.RequestBody);

                return
                    await ExecuteAsync<RegisterAPIResponse>(request, HttpStatusCode.OK, CancellationToken.None)
                        .ConfigureAwait(false);
            }
            catch (RegisterAPIException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new RegisterAPIException("Send medical history request failed.", ex);
            }
        }

        public async Task<RegisterAPIResponse> SendReferralsAsync(
            string authToken,
            string referrals)
        {
            try
            {
                var request = CreateRequest("/api/documents/referrals/", Method.POST, authToken)
                    .AddParameter(
                        name: "", value: referrals, type: ParameterType.RequestBody);

                return
                    await ExecuteAsync<RegisterAPIResponse>(request, HttpStatusCode.OK, CancellationToken.None)
                        .ConfigureAwait(false);
            }
            catch (RegisterAPIException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new RegisterAPIException("Send referrals request failed.", ex);
            }
        }

        public async Task<RegisterAPIResponse> SendMedicalDataAsync(
            string authToken,
            string medicalData)
        {
            try
            {
                // medicalData is inserted verbatim, so it must already be JSON text. For example,
                // "[1,2]" yields {"medical_data":[1,2]}.
                var rawBody = "{\"medical_data\":" + medicalData + "}";

                var request = CreateRequest("/api/clients/", Method.POST, authToken)
                    .AddParameter(
                        name: "", value: rawBody, type: ParameterType.RequestBody);

                return
                    await ExecuteAsync<RegisterAPIResponse>(request, HttpStatusCode.OK, CancellationToken.None)
                        .ConfigureAwait(false);
            }
            catch (RegisterAPIException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new RegisterAPIException("Send medical data request failed.", ex);
            }
        }

        public async Task<RegisterAPIResponse> SendAppointmentsAsync(
            string authToken,
            IReadOnlyCollection<Appointment> appointments)
        {
            try
            {
                var request = CreateRequest("/api/appointments/", Method.POST, authToken)
                    .AddJsonBody(appointments);

                // Unlike the other sends, success here is 201 Created; a 200 answer is treated as
                // an error by ExecuteAsync.
                return
                    await ExecuteAsync<RegisterAPIResponse>(request, HttpStatusCode.Created, CancellationToken.None)
                        .ConfigureAwait(false);
            }
            catch (RegisterAPIException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new RegisterAPIException("Send appointments request failed.", ex);
            }
        }

        public async Task<string> GetPatientDataAsync(string authToken, string requestId, CancellationToken cancellationToken)
        {
            try
            {
                // requestId is concatenated into the path as is, so "42" gives
                // /api/requests/42/pat/.
                var request = CreateRequest("/api/requests/" + requestId + "/pat/", Method.GET, authToken);

                var response =
                    await ExecuteAsync<RegisterAPIResponse>(request, HttpStatusCode.OK, cancellationToken)
                        .ConfigureAwait(false);

                // The patient data is the raw response text stored by ExecuteTaskAsync, not the
                // Message, Detail or Body fields parsed from it.
                return response.GetFullContent();
            }
            catch (RegisterAPIException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new RegisterAPIException("Get patient data request failed.", ex);
            }
        }

        public async Task SendPatientDataAsync(string authToken, string clientId, string patientData, CancellationToken cancellationToken)
        {
            try
            {
                // clientId is concatenated into the path, and patientData goes verbatim as the
                // body, as in SendMedicalHistoryAsync.
                var request = CreateRequest("/api/clients/" + clientId + "/synced/", Method.POST, authToken)
                        .AddParameter(name: "", value: patientData, type: ParameterType.RequestBody);

                // The parsed response is discarded, so this call fails only when the status is not
                // 200 or an exception is raised.
                await ExecuteAsync<RegisterAPIResponse>(request, HttpStatusCode.OK, cancellationToken)
                    .ConfigureAwait(false);
            }
            catch (RegisterAPIException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new RegisterAPIException("Send patient data request failed.", ex);
            }
        }

        public async Task<RegisterAPIResponse> FinishPatientDataRequestAsync(string authToken, string requestId, string error, CancellationToken cancellationToken)
        {
            try
            {
                var request = CreateRequest("/api/requests/" + requestId + "/synced/", Method.POST, authToken);

                // A null or empty error sends the POST with no body at all. Otherwise the body is
                // a JSON object with one "error" property holding the given text.
                if (!String.IsNullOrEmpty(error))
                {
                    request.AddJsonBody(new { error });
                }

                return await ExecuteAsync<RegisterAPIResponse>(request, HttpStatusCode.OK, cancellationToken)
                    .ConfigureAwait(false);
            }
            catch (RegisterAPIException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new RegisterAPIException("Finalizing patient data request failed.", ex);
            }
        }

        /// <summary>
        /// Every request is marked as JSON. When a token is present, it goes in an Authorization
        /// header with the Token scheme; LoginAsync passes none because it is the call that logs
        /// in.
        /// </summary>
        private static IRestRequest CreateRequest(string resource, Method method, string authToken = null)
        {
            var restRequest = new RestRequest(resource, method, DataFormat.Json);

            if (authToken != null)
            {
                restRequest.AddHeader("Authorization", "Token " + authToken);
            }

            return restRequest;
        }

        /// <summary>
        /// Returns the deserialised body only when the status equals the one expected code; any
        /// other status, even another success code, throws. For example, a 401 whose body
        /// deserialises with Detail "Invalid token" throws with "Invalid token", and a 500 with an
        /// empty body throws "Empty response from server".
        /// </summary>
        private async Task<TResponse> ExecuteAsync<TResponse>(IRestRequest request,
            HttpStatusCode expectedResponseCode, CancellationToken cancellationToken)
            where TResponse : RegisterAPIResponse, new()
        {
            var response = await ExecuteTaskAsync<TResponse>(request, cancellationToken).ConfigureAwait(false);

            if (response.StatusCode == expectedResponseCode)
            {
                return response.Data;
            }

            // Because ExecuteTaskAsync always fills response.Data, the message is chosen by
            // TryGetError. The raw content is used only when Detail, Body and Message are all
            // null.
            throw response.Data != null && response.Data.TryGetError(out var error)
                ? new RegisterAPIException(error)
                : new RegisterAPIException(!string.IsNullOrEmpty(response.Content)
                    ? response.Content
                    : "Empty response from server");
        }

        /// <summary>
        /// Wraps the rest client call in debug logging keyed by a fresh GUID, so a request line can
        /// be matched with its response or error line. The elapsed time comes from a stopwatch
        /// started before the request is logged.
        /// </summary>
        private async Task<IRestResponse<TResponse>> ExecuteTaskAsync<TResponse>(IRestRequest request,
            CancellationToken cancellationToken)
            where TResponse : RegisterAPIResponse, new()
        {
            var guid = Guid.NewGuid();

            var stopwatch = Stopwatch.StartNew();

            try
            {
                log.Debug("--> {0}: {1}", guid, SerializeRequest(request));

                var response = await restClient.ExecuteAsync<TResponse>(request, cancellationToken)
                    .ConfigureAwait(false);

                // The response content is encrypted like the request parameters, since it carries
                // the auth token and patient data.
                log.Debug("<-- {0} ({1}) {2}: {3}", guid, stopwatch.Elapsed, response.StatusCode, StringEncryptor.Encrypt(response.Content));

                // A body that yields no object leaves Data null. Replacing it with a new instance
                // lets SetFullContent run and lets ExecuteAsync return a non-null object, for
                // example on a 204.
                if (response.Data == null)
                {
                    response.Data = new TResponse();
                }

                // The raw text is stored on the response object so that GetPatientDataAsync can
                // return it unparsed.
                response.Data.SetFullContent(response.Content);

                return response;
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the exception is rethrown with its
                // original stack. The public method's catch then wraps it, so even an
                // OperationCanceledException reaches callers as the inner exception of a
                // RegisterAPIException.
                log.Error("<-- {0} ({1}): {2}", guid, stopwatch.Elapsed, ex.Message);

                throw;
            }
        }

        /// <summary>
        /// Produces one log line such as "POST &lt;server&gt;/api/auth/logout/ Parameters:
        /// 'Authorization'[HttpHeader]=&lt;encrypted&gt;". Parameter names and types stay readable,
        /// while each whole parameter is serialised to JSON and passed through
        /// StringEncryptor.Encrypt.
        /// </summary>
        private string SerializeRequest(IRestRequest request)
        {
            var messageBuilder = new System.Text.StringBuilder();

            messageBuilder.Append(request.Method)
                .Append(' ')
                .Append(apiServerUrl)
                .Append(request.Resource)
                .Append(' ')
                .Append("Parameters:");

            foreach (var parameter in request.Parameters)
            {
                messageBuilder.Append(' ')
                    .Append('\'').Append(parameter.Name).Append('\'')
                    .Append('[').Append(parameter.Type).Append(']')
                    .Append('=')
                    .Append(StringEncryptor.Encrypt(JsonConvert.SerializeObject(parameter)));
            }

            return messageBuilder.ToString();
        }

        /// <summary>
        /// Each Py3 variant uses the same server as its base release type. Any other value, such as
        /// an out-of-range cast, throws ConfigurationErrorsException.
        /// </summary>
        private static string GetAPIServerUrl()
        {
            switch (ApplicationInfo.ReleaseType)
            {
                case ReleaseType.Dev:
                case ReleaseType.DevPy3:
                    return "https://dev.forms-server.example";
                case ReleaseType.Staging:
                case ReleaseType.StagingPy3:
                    return "https://staging.forms-server.example";
                case ReleaseType.RTM:
                case ReleaseType.RTMPy3:
                    return "https://forms.forms-server.example";
                default:
                    throw new ConfigurationErrorsException(
                        $"Unknown release type {ApplicationInfo.ReleaseType}.");
            }
        }

        /// <summary>
        /// Sets up the shared client with the one-minute timeouts and JsonNetSerializer. That
        /// serializer handles both AddJsonBody bodies and the deserialisation of responses into
        /// TResponse.
        /// </summary>
        private static IRestClient CreateRestClient(string baseUrl)
        {
            return new RestClient(baseUrl)
            {
                Timeout = RestClientTimeoutMilliseconds,
                ReadWriteTimeout = RestClientReadWriteTimeoutMilliseconds
            }.UseSerializer(() => new JsonNetSerializer());
        }
    }
}
