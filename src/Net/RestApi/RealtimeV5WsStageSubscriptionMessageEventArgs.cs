/*
 * Carries one stage subscription payload to event handlers; Message is set only by the
 * constructor.
 */
namespace Solrarel.Net.RestApi
{
using System;

public class RealtimeV5WsStageSubscriptionMessageEventArgs : EventArgs
{
    public RealtimeV5StageSubscriptionPayload Message { get; private set; }

    public RealtimeV5WsStageSubscriptionMessageEventArgs(RealtimeV5StageSubscriptionPayload message)
    {
        this.Message = message;
    }
}
}
