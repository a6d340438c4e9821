/*
 * Carries the fields of an OAuth token reply (token type, access token, lifetime in seconds and
 * error description) under the standard's snake_case key names. Preserve keeps every member from
 * linker trimming.
 */
using Microsoft.Identity.Client;
using Xamarin.Essentials;
using Dropbox.Api;
using Newtonsoft.Json;
using Google.Apis.Util.Store;
using Google.Apis.Http;
using Google.Apis.Auth.OAuth2;
using static Google.Apis.Auth.OAuth2.Requests.AuthorizationCodeTokenRequest;
using Google.Apis.Auth.OAuth2.Requests;
using Google.Apis.Auth.OAuth2.Responses;
using MeltaRo;

namespace WorkingHours
{
    [SQLite.Preserve(AllMembers = true)]
    public class DropboxRefreshTokenReponse
    {
        public string token_type { get; set; }
        public string access_token { get; set; }
        public int expires_in { get; set; }
        public string error_description { get; set; }
    }
}
