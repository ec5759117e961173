/*
 * Gathers system information asynchronously as a SysInfoDetails result.
 */
using Solrarel.Net.RestApi;
using System;
using System.Threading.Tasks;

namespace Solrarel.Runtime
{
    public interface ISysInfoProvider : IDisposable
    {
        Task<SysInfoDetails> GetSysInfoAsync();
    }
}
