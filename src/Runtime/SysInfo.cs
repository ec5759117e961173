using Solrarel.Net.RestApi;
using System;
using System.Threading.Tasks;

namespace Solrarel.Runtime
{
    /// <summary>
    /// Static facade over one ISysInfoProvider; every call fails with InvalidOperationException until
    /// Init has been called.
    /// </summary>
    public static class SysInfo
    {
        private static ISysInfoProvider provider = null;

        /// <returns>Reference to the passed in ISysInfoProvider instance</returns>
        public static ISysInfoProvider Init(ISysInfoProvider provider)
        {
            SysInfo.provider = provider;
            return SysInfo.provider;
        }

        private static ISysInfoProvider CheckInst()
        {
            if (SysInfo.provider == null)
            {
                throw new InvalidOperationException("SysInfo has not been initialized");
            }
            return SysInfo.provider;
        }

        public static Task<SysInfoDetails> GetSysInfoAsync()
        {
            return CheckInst().GetSysInfoAsync();
        }
    }
}
