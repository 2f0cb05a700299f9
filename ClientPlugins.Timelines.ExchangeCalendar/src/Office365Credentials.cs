/*
 * Holds one user's Graph access token, its expiry, the account name and the serialized token cache
 * with its format label. The object is filled either from an MSAL authentication result or from a
 * timeline's saved options, and Office365Authentication reads the cache from it before refreshing.
 */
using System;
using System.Linq;
using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class Office365Credentials
    {
        internal DateTimeOffset ValidUntilUtc { get; private set; }
        internal string AccessToken { get; private set; }
        internal string Email { get; private set; }
        internal byte[] SerializedTokenCache { get; private set; }
        internal string TokenCacheFormat { get; private set; }

        /// <summary>
        /// This constructor leaves TokenCacheFormat null.
        /// </summary>
        public Office365Credentials(DateTimeOffset validUntilUtc, string accessToken, string email, byte[] serializedTokenCache)
        {
            ValidUntilUtc = validUntilUtc;
            AccessToken = accessToken;
            Email = email;
            SerializedTokenCache = serializedTokenCache;
        }

        public Office365Credentials()
        {
        }

        public void SetGlobalCredentials(AuthenticationResult authResult, byte[] serializedTokenCache, string serializedTokenCacheFormat)
        {
            // Converting the expiry to UTC keeps ValidUntilUtc on a zero offset whatever zone MSAL
            // reports.
            ValidUntilUtc = authResult.ExpiresOn.ToUniversalTime();
            AccessToken = authResult.AccessToken;
            Email = authResult.Account.Username;
            SerializedTokenCache = serializedTokenCache;
            TokenCacheFormat = serializedTokenCacheFormat;
        }

        public void SetGlobalCredentialsFromTimelineOptions(ExchangeCalendarTimeline timeline)
        {
            try
            {
                ValidUntilUtc = DateTimeOffset.Parse(timeline.ValidUntilUtc);
            }
            catch (FormatException)
            {
                // An unparsable stored expiry becomes the earliest possible instant, so the token
                // counts as already expired.
                ValidUntilUtc = DateTimeOffset.MinValue;
            }

            // Email is not restored on this path; it keeps whatever value it held before.
            AccessToken = timeline.AccessToken;
            // Casts each stored element to a byte to rebuild the raw cache bytes.
            SerializedTokenCache = timeline.SerializedTokenCache.Select(value => (byte)value).ToArray();
            TokenCacheFormat = timeline.SerializedTokenCacheFormat;
        }
    }
}
