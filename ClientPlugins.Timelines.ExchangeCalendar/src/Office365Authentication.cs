/*
 * Signs a user in to Microsoft Graph through MSAL and stores the resulting token, account name and
 * serialized token cache in a shared Office365Credentials object. The private byte field carries
 * the cache between the credentials and MSAL's cache handlers: the before-access handler loads it
 * into a new client, and the after-access handler writes changes back into it. The silent path
 * tries the saved cache first and falls back to interactive sign-in when MSAL reports that user
 * interaction is required.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class Office365Authentication
    {
        private readonly Office365Credentials _globalCredentials;
        /// <summary>
        /// Holds the serialized token cache shared by both public methods and both cache handlers;
        /// null means there is no cache to load.
        /// </summary>
        private byte[] _serializedTokenCache;

        /// <summary>
        /// Stored with the cache so readers know its encoding; it matches the SerializeMsalV3 call
        /// in AfterAccessNotification.
        /// </summary>
        private const string TokenCacheFormat = "MsalV3";

        public Office365Authentication(Office365Credentials globalCredentials)
        {
            _globalCredentials = globalCredentials;
        }

        public async Task AuthenticateAsync()
        {
            var app = PublicClientApplicationBuilder.Create(AuthenticationConstants.ClientId)
                .WithTenantId(AuthenticationConstants.Tenant)
                .WithRedirectUri(AuthenticationConstants.ReplyUri)
                .Build();
            // The after-access handler captures any cache change made during interactive sign-in
            // into _serializedTokenCache.
            app.UserTokenCache.SetAfterAccess(AfterAccessNotification);
            var authResult = await app.AcquireTokenInteractive(new[] { AuthenticationConstants.GraphResource }).ExecuteAsync();

            // If sign-in changed nothing in the cache, the handler did not fire, so whatever bytes
            // the field already held are passed on unchanged.
            _globalCredentials.SetGlobalCredentials(authResult, _serializedTokenCache, TokenCacheFormat);
        }

        public async Task RefreshTokenSilentlyAsync(bool shouldAuthenticate)
        {
            try
            {
                // Copies the stored cache first so that a direct interactive sign-in also passes
                // the previous bytes on when nothing changes.
                _serializedTokenCache = _globalCredentials.SerializedTokenCache;
                if (shouldAuthenticate)
                {
                    await AuthenticateAsync().ConfigureAwait(false);
                }
                else
                {
                    var app = PublicClientApplicationBuilder.Create(AuthenticationConstants.ClientId)
                        .WithTenantId(AuthenticationConstants.Tenant).Build();
                    // The before-access handler loads the saved cache before accounts are read and
                    // silent acquisition runs.
                    app.UserTokenCache.SetBeforeAccess(BeforeAccessNotification);

                    var accounts = await app.GetAccountsAsync().ConfigureAwait(false);

                    // The after-access handler is registered only after accounts are read, so only
                    // the cache changes made by the silent token request are captured.
                    app.UserTokenCache.SetAfterAccess(AfterAccessNotification);

                    // With no cached account, FirstOrDefault yields null and the silent request
                    // cannot use a cached account.
                    var authResult = await app.AcquireTokenSilent(new[] { AuthenticationConstants.GraphResource }, accounts.FirstOrDefault()).ExecuteAsync();

                    _globalCredentials.SetGlobalCredentials(authResult, _serializedTokenCache, TokenCacheFormat);
                }
            }
            catch (Exception exception)
            {
                // Only a UI-required failure leads to interactive sign-in; any other exception is
                // logged and swallowed, which leaves the credentials unchanged.
                if (exception is MsalUiRequiredException)
                {
                    await AuthenticateAsync().ConfigureAwait(false);
                }
                else
                {
                    LogHelper.LogException(exception);
                }
            }
        }

        private void BeforeAccessNotification(TokenCacheNotificationArgs notification)
        {
            if (_serializedTokenCache != null)
            {
                try
                {
                    // Passing false merges into the cache instead of clearing it; if the bytes are
                    // not MsalV3, the older V2 format is tried next.
                    notification.TokenCache.DeserializeMsalV3(_serializedTokenCache, false);
                }
                catch (Exception e)
                {
                    LogHelper.LogException(e);
                    try
                    {
                        notification.TokenCache.DeserializeMsalV2(_serializedTokenCache);
                    }
                    catch (Exception exception)
                    {
                        LogHelper.LogException(exception);
                    }
                }
            }
        }

        private void AfterAccessNotification(TokenCacheNotificationArgs notification)
        {
            // Re-serializes only on a real change, so reads leave the previous bytes in place.
            if (notification.HasStateChanged)
            {
                _serializedTokenCache = notification.TokenCache.SerializeMsalV3();
            }
        }
    }
}
