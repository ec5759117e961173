/*
 * A plain list of headers; duplicate names stay as separate entries.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Solrarel.Net.Http
{
    public class HttpHeaders : List<HttpHeader>
    {
        public HttpHeaders() : base()
        {
        }
    }
}
