/*
 * Decides whether the current user holds a licence and persists the outcome in the licence
 * settings. CheckAsync logs in with the stored e-mail and password when no auth token is saved. It
 * then asks the register API for the account tied to the token, and logs out whenever that account
 * is not licensed. API errors clear the licence and the token. Other exceptions keep the licence
 * for a grace period counted from the last successful login. An old product key validated against
 * this machine's ID is the final fallback.
 */
using System;
using System.Threading.Tasks;
using VelnoRa.Common;
using VelnoRa.Common.Account;
using VelnoRa.Common.Licence;
using VelnoRa.Common.Settings;
using AlsaVia.Common.Util;
using NLog;

namespace AlsaVia.Common.Account
{
    public sealed class AccountChecker
    {
        /// <summary>
        /// Grace period during which unexpected (non-API) errors still leave IsLicensed true,
        /// measured from LastSuccessfulLogin.
        /// </summary>
        private static readonly TimeSpan ValidationExpiryTimeout = TimeSpan.FromDays(14);

        private readonly ISettingsManager settingsManager;
        private readonly IRegisterAPI registerAPI;
        private readonly ILogger log;

        public AccountChecker(ISettingsManager settingsManager, IRegisterAPI registerAPI, ILogger log)
        {
            this.settingsManager = settingsManager ?? throw new ArgumentNullException(nameof(settingsManager));
            this.registerAPI = registerAPI ?? throw new ArgumentNullException(nameof(registerAPI));
            this.log = log ?? throw new ArgumentNullException(nameof(log));
        }

        /// <summary>
        /// Holds the result of the latest CheckAsync. It is false until the first check completes.
        /// </summary>
        public bool IsLicensed { get; private set; }

        /// <summary>
        /// Returns true when the server answered for the same user, even if that user is
        /// unlicensed, or when the product-key fallback succeeds. It returns false on API errors,
        /// missing tokens, user mismatch or unexpected errors, while IsLicensed reports the licence
        /// itself.
        /// </summary>
        public async Task<bool> CheckAsync()
        {
            var isCheckSuccessful = false;
            var licenceSettings = settingsManager.GetSettings<LicenceSettings>();
            try
            {
                // With no saved token a fresh login is made. If the login yields an empty token,
                // the next check falls into the no-token branch.
                if (string.IsNullOrEmpty(licenceSettings.AuthToken))
                {
                    var login = await registerAPI.LoginAsync(licenceSettings.EMail, licenceSettings.Password, ApplicationInfo.InstanceName).ConfigureAwait(false);
                    licenceSettings.AuthToken = login.Token;
                }

                if (!string.IsNullOrEmpty(licenceSettings.AuthToken))
                {
                    var accountInfo = await registerAPI.GetAccountInfoAsync(licenceSettings.AuthToken).ConfigureAwait(false);
                    // The token may belong to another account if the e-mail setting changed after
                    // login. Such a token is treated as unlicensed, and the user-mismatch branch
                    // leaves isCheckSuccessful false.
                    if (!string.Equals(accountInfo.EMail, licenceSettings.EMail, StringComparison.OrdinalIgnoreCase))
                    {
                        log.Warn("Licence check failed: current authentication token belongs to a different user \"{0}\", current user is \"{1}\".", accountInfo.EMail, licenceSettings.EMail);
                        IsLicensed = false;
                    }
                    else
                    {
                        log.Info("Licence check successful: user {0} is {1}licensed.", licenceSettings.EMail, accountInfo.IsLicensed ? "" : "not ");
                        IsLicensed = accountInfo.IsLicensed;
                        isCheckSuccessful = true;
                    }

                    // Covers both a user mismatch and an unlicensed account. Clearing the token
                    // forces a new login with the stored credentials on the next check.
                    if (!IsLicensed)
                    {
                        await LogOutSafeAsync(licenceSettings).ConfigureAwait(false);
                    }
                }
                else
                {
                    log.Info("Licence check failed: no authentication token.");
                    IsLicensed = false;
                }

                // Runs only on paths where the server gave a definite answer. The unexpected-error
                // branch skips it, so LastSuccessfulLogin keeps counting the grace period.
                SaveLoginResult(licenceSettings);
            }
            catch (RegisterAPIException ex)
            {
                log.Info(ex, "Licence check failed: API error");
                IsLicensed = false;
                await LogOutSafeAsync(licenceSettings).ConfigureAwait(false);
                SaveLoginResult(licenceSettings);
            }
            catch (Exception ex) // allow some time for problem with server or network connection to clear
            {
                log.Info(ex, "Licence check failed: unexpected error");
                // For example, a last success 10 days ago gives false and the licence is kept,
                // while 15 days ago gives true and the licence is dropped. The token and settings
                // are left untouched here.
                var timeout = (DateTime.UtcNow - licenceSettings.LastSuccessfulLogin) > ValidationExpiryTimeout;
                log.Debug("Timeout expired: {0}", timeout);
                IsLicensed = !timeout;
            }

            // Runs after settings were saved, so a licence granted only by the product key neither
            // purges the key nor updates LastSuccessfulLogin.
            if (!IsLicensed && licenceSettings.ProductKey != null && SystemInfo.GetMaxDevicesCount(SystemInfo.ComputerID, licenceSettings.ProductKey) != 0)
            {
                log.Info("Licence check successful: old product key verified");
                IsLicensed = true;
                isCheckSuccessful = true;
            }

            return isCheckSuccessful;
        }

        /// <summary>
        /// Mutates the shared settings object and saves it. Any token change made earlier in
        /// CheckAsync is persisted in the same save.
        /// </summary>
        private void SaveLoginResult(LicenceSettings licenceSettings)
        {
            log.Debug("Saving login result");
            if (IsLicensed)
            {
                licenceSettings.LastSuccessfulLogin = DateTime.UtcNow;
                // Once the new license has been confirmed, purge the product key
                licenceSettings.ProductKey = null;
            }
            else
            {
                licenceSettings.LastSuccessfulLogin = LicenceSettings.LastSuccessfulLoginExpired;
            }
            settingsManager.SaveSettings(licenceSettings);
        }

        /// <summary>
        /// Never throws. Failures are only logged, and the token is cleared in every case so a
        /// rejected token is not reused.
        /// </summary>
        private async Task LogOutSafeAsync(LicenceSettings licenceSettings)
        {
            try
            {
                if (!string.IsNullOrEmpty(licenceSettings.AuthToken))
                {
                    await registerAPI.LogoutAsync(licenceSettings.AuthToken).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, "Unexpected error during log out.");
            }
            finally
            {
                licenceSettings.AuthToken = null;
            }
        }
    }
}
