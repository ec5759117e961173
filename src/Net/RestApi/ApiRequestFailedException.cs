/*
 * Turns a failed HTTP response into an exception that records the status code and reason phrase
 * and, for JSON bodies, the raw body text. The factory is async because reading the body needs an
 * await, so callers await it and then throw what it returns.
 */
using Solrarel.Net.Http;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Solrarel.Net.RestApi
{
	public class ApiRequestFailedException : Exception
	{
		public HttpStatusCode HttpStatusCode { get; set; }
		public string HttpReasonPhrase { get; set; }
		public string ResponseJson { get; set; }

		public ApiRequestFailedException(string message) : this(message, null)
		{ }

		public ApiRequestFailedException(string message, Exception innerException) : base(message, innerException)
		{ }

		public static async Task<ApiRequestFailedException> FromHttpResponseMessageAsync(HttpResponseMessage response)
		{
			// The reason phrase also becomes the exception message, so a response without one
			// gives a null message.
			ApiRequestFailedException exception = new ApiRequestFailedException(response.ReasonPhrase)
			{
				HttpStatusCode = response.StatusCode,
				HttpReasonPhrase = response.ReasonPhrase
			};

			// Only an exact "application/json" media type keeps the body, compared ordinally and
			// case-sensitively; any other or no type leaves ResponseJson null.
			if (string.Equals("application/json", response.Content.Headers.ContentType?.MediaType))
			{
				byte[] content = await HttpContentHelper.ReadByteArrayResponseContentAsync(response.Content);
				// The bytes are decoded as UTF-8 whatever charset the Content-Type header names.
				exception.ResponseJson = System.Text.Encoding.UTF8.GetString(content);
			}

			return exception;
		}
	}
}
