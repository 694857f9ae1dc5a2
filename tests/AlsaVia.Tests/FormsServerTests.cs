/*
 * Checks RegisterAPI and AccountChecker against a forms-server script that each test instance
 * starts with its own data folder. RegisterAPI's logger writes into an in-memory NLog target, so
 * the tests can search every logged line. What the server received is read back from
 * received.jsonl in that data folder. AccountChecker works over a JSON settings file in a per-test
 * temporary folder. Its LicenceSettings are arranged first and read back after CheckAsync to see
 * what the check stored.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using AlsaVia.Common.Account;
using NLog;
using NLog.Config;
using NLog.Targets;
using VelnoRa.Common.Account;
using VelnoRa.Common.IO;
using VelnoRa.Common.Licence;
using VelnoRa.Common.Settings;
using Xunit;

namespace AlsaVia.Tests
{
    public sealed class FormsServerTests : IDisposable
    {
        /// <summary>
        /// Each instance of this class starts its own server; its Port and DataFolder are used
        /// below.
        /// </summary>
        private readonly StubServer server = new StubServer("stubs/forms-server/forms_server.py", "--data {data}");
        /// <summary>
        /// A layout of the bare message makes each stored line exactly the text RegisterAPI logged,
        /// so the prefix and substring checks see it unchanged.
        /// </summary>
        private readonly MemoryTarget apiLog = new MemoryTarget { Layout = "${message}" };
        private readonly RegisterAPI api;
        /// <summary>
        /// Only a path at this point. The folder is created through the settings manager, and
        /// Dispose deletes it only if it exists.
        /// </summary>
        private readonly string settingsFile = Path.Combine(Path.GetTempPath(), "alsavia-licence-" + Guid.NewGuid(), "settings.json");

        public FormsServerTests()
        {
            var logging = new LoggingConfiguration();
            // Every level goes to the memory target, so nothing RegisterAPI logs escapes the
            // checks below.
            logging.AddRuleForAllLevels(apiLog);
            api = new RegisterAPI("http://127.0.0.1:" + server.Port, new LogFactory(logging).GetLogger("RegisterAPI"));
        }

        public void Dispose()
        {
            server.Dispose();
            if (Directory.Exists(Path.GetDirectoryName(settingsFile)))
                Directory.Delete(Path.GetDirectoryName(settingsFile), true);
        }

        [Fact]
        public async Task EachCallReachesItsEndpointAndItsAnswerComesBack()
        {
            var login = await api.LoginAsync("desk@practice.example", "secret", "PC");
            Assert.False(string.IsNullOrEmpty(login.Token));

            var account = await api.GetAccountInfoAsync(login.Token);
            Assert.Equal("desk@practice.example", account.EMail);
            Assert.False(account.IsLicensed);
            Assert.False((await api.CheckLicenceAsync(login.Token)).IsLicensed);

            await api.SendMedicalHistoryAsync(login.Token, "{\"allergies\":[\"latex\"]}");
            await api.SendReferralsAsync(login.Token, "[{\"to\":\"Dr. Who\"}]");
            await api.SendMedicalDataAsync(login.Token, "[1]");
            var received = File.ReadAllText(Path.Combine(server.DataFolder, "received.jsonl"));
            Assert.Contains("latex", received);
            Assert.Contains("Dr. Who", received);
            // The medical data arrives wrapped under a medical_data key. The escaped quotes show
            // the server stored it as a JSON string inside the received line.
            Assert.Contains("{\\\"medical_data\\\":[1]}", received);

            // Requests and responses are logged encrypted: neither the token nor the account's data.
            Assert.Contains(apiLog.Logs, line => line.StartsWith("<-- "));
            // The login token and the account's e-mail must not appear in plain text on any logged
            // line.
            Assert.DoesNotContain(apiLog.Logs, line => line.Contains(login.Token) || line.Contains("desk@practice.example"));

            await api.LogoutAsync(login.Token);
            // After logout the same token is refused, and the server's message becomes the
            // exception's Message.
            var refused = await Assert.ThrowsAsync<RegisterAPIException>(() => api.GetAccountInfoAsync(login.Token));
            Assert.Equal("Invalid token.", refused.Message);
        }

        [Fact]
        public async Task EmptyCredentialsAreRefusedBeforeAnyRequest()
        {
            // The empty password is rejected on the client side: the server never writes
            // received.jsonl.
            var refused = await Assert.ThrowsAsync<RegisterAPIException>(() => api.LoginAsync("desk@practice.example", "", "PC"));
            Assert.Equal("Password cannot be empty.", refused.Message);
            Assert.False(File.Exists(Path.Combine(server.DataFolder, "received.jsonl")));
        }

        /// <summary>
        /// Builds settings on the shared settingsFile, lets the test fill LicenceSettings, saves
        /// them, and only then creates AccountChecker, so the checker starts from the arranged
        /// values. The settings manager is returned so the test can read back what the check
        /// stored.
        /// </summary>
        private AccountChecker CreateChecker(IRegisterAPI registerAPI, Action<LicenceSettings> arrange, out ISettingsManager settingsManager)
        {
            settingsManager = new JsonFileSettingsManager(settingsFile, new FileSystem(), LogManager.GetLogger("Settings"));
            var licence = settingsManager.GetSettings<LicenceSettings>();
            arrange(licence);
            settingsManager.SaveSettings(licence);
            return new AccountChecker(settingsManager, registerAPI, LogManager.GetLogger("AccountChecker"));
        }

        [Fact]
        public async Task ARefusedLicenceLogsTheTokenOutAndExpiresTheLastLogin()
        {
            // Valid credentials and a recent login. The server reports the account as unlicensed,
            // so CheckAsync returns true (the API calls worked) while IsLicensed stays false.
            var checker = CreateChecker(api, l => { l.EMail = "desk@practice.example"; l.Password = "secret"; l.LastSuccessfulLogin = DateTime.UtcNow; }, out var settingsManager);

            Assert.True(await checker.CheckAsync());

            Assert.False(checker.IsLicensed);
            var licence = settingsManager.GetSettings<LicenceSettings>();
            Assert.Null(licence.AuthToken);
            // The stored login time is replaced by LastSuccessfulLoginExpired, and the token is
            // cleared after the logout.
            Assert.Equal(LicenceSettings.LastSuccessfulLoginExpired, licence.LastSuccessfulLogin);
        }

        [Fact]
        public async Task NoCredentialsFailTheCheckAsAnApiError()
        {
            // An empty arrange leaves no e-mail or password, so the login fails as an API error.
            // CheckAsync returns false and the last login is marked expired.
            var checker = CreateChecker(api, l => { }, out var settingsManager);

            Assert.False(await checker.CheckAsync());
            Assert.False(checker.IsLicensed);
            Assert.Equal(LicenceSettings.LastSuccessfulLoginExpired, settingsManager.GetSettings<LicenceSettings>().LastSuccessfulLogin);
        }

        [Fact]
        public async Task ATokenTheServerRefusesIsAnApiErrorThatClearsIt()
        {
            // Even with credentials present, the refused stale token makes CheckAsync return
            // false, and the stored token is cleared.
            var checker = CreateChecker(api, l => { l.EMail = "desk@practice.example"; l.Password = "secret"; l.AuthToken = "stale"; }, out var settingsManager);

            Assert.False(await checker.CheckAsync());

            Assert.False(checker.IsLicensed);
            Assert.Null(settingsManager.GetSettings<LicenceSettings>().AuthToken);
        }
    }
}
