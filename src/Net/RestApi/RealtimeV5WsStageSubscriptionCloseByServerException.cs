/*
 * Carries the WebSocket close status reported when the server ends a stage subscription; the
 * status may be null.
 */
using System;
using System.Net.WebSockets;

namespace Solrarel.Net.RestApi
{
    public class RealtimeV5WsStageSubscriptionCloseByServerException : Exception
    {
        public WebSocketCloseStatus? CloseStatus { get; set; }

        public RealtimeV5WsStageSubscriptionCloseByServerException(WebSocketCloseStatus? closeStatus) : base("WebSocket subscription closed by server")
        {
            this.CloseStatus = closeStatus;
        }
    }
}
