/*
 * Routes Google API client requests through the app's shared message handler from Tools.
 */
using System.Net.Http;
using Google.Apis.Http;
using MeltaRo;

namespace WorkingHours;

public class GoogleHttpClientFactory : HttpClientFactory
{
	protected override HttpMessageHandler CreateHandler(CreateHttpClientArgs args)
	{
		return Tools.HttpMessageHandler;
	}
}
