/*
 * Models one named HTTP header that can carry several values.
 */
using System.Collections.Generic;

namespace Solrarel.Net.Http
{

    public class HttpHeader
    {

        public string Name { get; set; }
        public IEnumerable<string> Value { get; set; }

        public HttpHeader(string name, IEnumerable<string> value)
        {
            Name = name;
            Value = value;
        }

        public HttpHeader(string name, string value)
        {
            Name = name;
            // A single value is wrapped in a one-element array, so a null value still yields one
            // null element.
            Value = new string[]
            {
                value
            };
        }

    }

}
