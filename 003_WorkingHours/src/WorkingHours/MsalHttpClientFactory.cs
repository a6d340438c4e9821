/*
 * Supplies MSAL with the app's shared HttpClient from Tools for its network calls.
 */
using Microsoft.Identity.Client;
using System.Net.Http;
using MeltaRo;

namespace WorkingHours
{
    public class MsalHttpClientFactory : IMsalHttpClientFactory
    {
        public HttpClient GetHttpClient()
        {
            return Tools.HttpClient;
        }
    }

}
