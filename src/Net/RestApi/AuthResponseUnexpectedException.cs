/*
 * An exception with a message, an optional inner exception and a ResponseJson property that
 * neither constructor sets.
 */
using System;

namespace Solrarel.Net.RestApi
{
	public class AuthResponseUnexpectedException : Exception
	{
		public string ResponseJson { get; set; }

		public AuthResponseUnexpectedException(string message) : this(message, null)
		{ }

		public AuthResponseUnexpectedException(string message, Exception innerException) : base(message, innerException)
		{ }
	}
}
