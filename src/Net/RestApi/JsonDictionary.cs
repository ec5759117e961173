/*
 * Plain string-keyed dictionary with no members of its own.
 */
using System.Collections.Generic;

namespace Solrarel.Net.RestApi
{
    public class JsonDictionary<T> : Dictionary<string, T> { }
}
