/*
 * Holds a WebDAV server address together with the user name and password used to sign in to it.
 */
using System.Security;
using Xamarin.Essentials;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using WebDav;
using MeltaRo;

namespace WorkingHours
{
    public class WebDavCredentials
    {
        public string URL { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
