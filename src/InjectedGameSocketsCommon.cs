/*
 * Shared types for sockets to injected games: a lifecycle callback that carries a process ID with
 * its InjectedGame, plus enums of socket states and socket events. Idle, at 0, is the default
 * state.
 */
using Newtonsoft.Json;
using System.Net.WebSockets;
using System.Threading;
using WebSocketSharp;
using Timer = System.Threading.Timer;

namespace solrarel
{
    internal delegate void ApplicationLifecycleEvent(int processId, InjectedGame application);

    public enum SocketState
    {
        Idle,
        Starting,
        Authorizing,
        Connected,
        Connecting,
        Retrying,
        Stopping
    }

    public enum SocketEvent
    {
        Start,
        Opened,
        MessageReceived,
        Stop,
        Closed,
        Error,
        Connect
    }
}
