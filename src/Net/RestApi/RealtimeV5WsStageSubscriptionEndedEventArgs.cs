/*
 * Tells why a stage subscription ended and holds any related exception.
 */
using System;

namespace Solrarel.Net.RestApi
{
    public class RealtimeV5WsStageSubscriptionEndedEventArgs
    {
        /// <summary>
        /// Fixed by the constructor; Exception, unlike it, can be replaced afterward.
        /// </summary>
        public RealtimeV5WsStageSubscriptionEndedReasons Reason { get; private set; }
        public Exception Exception { get; set; }

        public RealtimeV5WsStageSubscriptionEndedEventArgs(RealtimeV5WsStageSubscriptionEndedReasons reason, Exception ex)
        {
            Reason = reason;
            Exception = ex;
        }
    }
}
