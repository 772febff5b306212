using System.Net.Http;
using Chat.Core.Interfaces;

namespace Chat.Droid.Services
{
	/// <summary>
	/// The platform's HTTP handler for the core's clients (HttpClientFactory), a new one each time.
	/// </summary>
	public class DroidHttpMessageHandlerHelper : IHttpMessageHandlerHelper
	{
		public HttpMessageHandler CreateHttpMessageHandler()
		{
			return new HttpClientHandler();
		}
	}
}
