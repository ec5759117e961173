/*
 * Controllable subscription to stage updates. Start and Stop drive it, and it reports opening,
 * messages, and an end with a reason.
 */
using System;

namespace Solrarel.Net.RestApi
{
    /// <summary>
    /// None, at 0, is the default reason.
    /// </summary>
    public enum RealtimeV5WsStageSubscriptionEndedReasons
    {
        None = 0,
        CancelledByOwn,
        CancelledByTimeout,
        ClosedByClient,
        ClosedByServer,
        Unexpected
    }

    public interface IRealtimeV5WsStageSubscription : IDisposable
    {
        // Start/Stop control

        void Start();

        void Stop();

        // Events

        event EventHandler Opened;

        event RealtimeV5WsStageSubscriptionEndedEventHandler Ended;

        event RealtimeV5WsStageSubscriptionMessageEventHandler Message;
    }
}
