/*
 * Keeps one websocket open to a realtime service and turns its frames into typed MessageReceived
 * events. Public Start and Stop, the socket callbacks and the keepalive all lock this instance
 * before acting, and each socket event becomes a state machine event whose handler creates,
 * authorizes, keeps alive, retries or tears down the socket. A connection must authorize before
 * anything is dispatched: the first frame carries request headers, and only a reply with status
 * 200 moves the client to Connected. Drops while connecting or connected schedule a reconnect;
 * Stop cancels the shared token, which makes the connect, authorize, retry and keepalive paths
 * return early.
 */
using System.Windows.Threading;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using System.Threading;
using Solrarel;
using WebSocketSharp;
using System.IO;
using Solrarel.UIDependencies;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;

namespace solrarel
{
    /// <summary>
    /// Websocket client for one realtime service. A small state machine drives it through Idle,
    /// Starting, Connecting, Authorizing, Connected, Retrying and Stopping. The machine runs one
    /// transition at a time, so handlers never run at the same time.
    /// </summary>
    public class RealtimeClient<T>
    {
        /// <summary>
        /// The keepalive timer is registered with this interval only after authorization succeeds.
        /// </summary>
        private static TimeSpan kHealInterval = TimeSpan.FromSeconds(20);
        /// <summary>
        /// Both strings include their JSON quotes; the acknowledgement is matched by whole-text
        /// equality in _DispatchMessage, so a reply differing in spacing or case is parsed as a
        /// typed message instead.
        /// </summary>
        private const string kHealRequest = "\"HEALZ\"";
        private const string kHealResponse = "\"THANKS\"";
        private static readonly TimeSpan kRetryStep = TimeSpan.FromMilliseconds(500);
        private static readonly TimeSpan kMaxRetryInterval = TimeSpan.FromMilliseconds(500);

        public delegate void RealtimeMessageReceived(T message);
        public event RealtimeMessageReceived MessageReceived;

        /// <summary>
        /// Delay for the next reconnect; nothing in this class resets it after a successful
        /// connection.
        /// </summary>
        private TimeSpan _retryInterval = kRetryStep;
        private String _uri;
        private String _serviceName;
        private StateMachine<SocketState, SocketEvent, EventArgs> _stateMachine;
        private WebSocket _socket;
        private CancellationTokenSource _cancelTokenSource;
        /// <summary>
        /// Copied from the source in _Start so handlers can check it; before the first Start it is
        /// the default token, which is never cancelled.
        /// </summary>
        private CancellationToken _cancelToken;
        private SolrarelTimer _healTimer;
        private SolrarelTimer _retryTimer;

        public RealtimeClient(String serviceName, String uri, String apiEnvironment)
        {
            _serviceName = serviceName;
            // The uri is a format string whose {0} is filled with the current user's stage ID
            // before the environment adjustment.
            _uri = String.Format(uri, SolrarelUser.User.ApiUser.StageID);
            _uri = Solrarel.Net.UrlHelper.AdjustUrlForEnvironment(_uri, apiEnvironment);
            _stateMachine = new StateMachine<SocketState, SocketEvent, EventArgs>("Realtime-" + serviceName, SocketState.Idle, false);
            // Start is registered only for Idle, and the socket events only for the states listed
            // below.
            _stateMachine.RegisterStateTransitionHandler(SocketState.Idle, SocketEvent.Start, _Start);
            _stateMachine.RegisterStateTransitionHandler(SocketState.Starting, SocketEvent.Connect, _Connect);
            _stateMachine.RegisterStateTransitionHandler(SocketState.Connecting, SocketEvent.Opened, _Authorize);
            _stateMachine.RegisterStateTransitionHandler(SocketState.Authorizing, SocketEvent.MessageReceived, _AuthorizeResponse);
            _stateMachine.RegisterStateTransitionHandler(SocketState.Connected, SocketEvent.MessageReceived, _DispatchMessage);
            // Stop is registered for every state, so it can interrupt connecting, authorizing,
            // retrying or a connected session.
            _stateMachine.RegisterDefaultStateTransitionHandler(SocketEvent.Stop, _Stop);
            _stateMachine.RegisterStateTransitionHandler(SocketState.Stopping, SocketEvent.Closed, _Closed);
            // Error or Closed while Connecting, and Closed while Connected, lead to a reconnect;
            // Error while Connected has no handler here.
            _stateMachine.RegisterStateTransitionHandler(SocketState.Connecting, SocketEvent.Error, _Retry);
            _stateMachine.RegisterStateTransitionHandler(SocketState.Connecting, SocketEvent.Closed, _Retry);
            _stateMachine.RegisterStateTransitionHandler(SocketState.Connected, SocketEvent.Closed, _Retry);
            _stateMachine.RegisterStateTransitionHandler(SocketState.Retrying, SocketEvent.Connect, _Connect);
            Solrarel.Diagnostics.Log.Info("Connecting to " + _uri);
        }

        /// <summary>
        /// The finalizer calls _Stop directly rather than through the state machine, so it cancels
        /// the token and closes any socket without changing the recorded state.
        /// </summary>
        ~RealtimeClient()
        {
            lock (this)
            {
                _Stop(SocketEvent.Stop, null);
            }
        }

        public void Start()
        {
            // Socket callbacks and the keepalive lock the same object, so public calls and socket
            // events take turns.
            lock (this)
            {
                _stateMachine.ProcessEvent(SocketEvent.Start, null);
            }
        }

        public void Stop()
        {
            lock (this)
            {
                _stateMachine.ProcessEvent(SocketEvent.Stop, null);
            }
        }

        private SocketState _Start(SocketEvent evt, EventArgs e)
        {
            // A new linked source on each Start, so application shutdown also cancels this client;
            // _Stop cancels, disposes and clears it.
            _cancelTokenSource = CancellationTokenSource.CreateLinkedTokenSource(new[] { UIApp.CurrentApp.ApplicationCancellationToken });
            _cancelToken = _cancelTokenSource.Token;
            try
            {
                // Connect is raised from a pool thread rather than inside this transition; in
                // Starting it is handled by _Connect.
                Task.Run(() => { _stateMachine.ProcessEvent(SocketEvent.Connect, null); });
            }
            catch (Exception ex)
            {
                Solrarel.Diagnostics.Log.Error(String.Format("Failed to start realtime client task with exception {0}", ex));
                return SocketState.Idle;
            }
            return SocketState.Starting;
        }

        private SocketState _Retry(SocketEvent evt, EventArgs e)
        {
            // After Stop or application shutdown the event leaves the state unchanged and no
            // reconnect is scheduled.
            if (_cancelToken.IsCancellationRequested)
            {
                return _stateMachine.CurrentState;
            }
            // CurrentState is still the state the drop happened in: Connected reports a lost
            // session, Connecting a failed attempt.
            if (_stateMachine.CurrentState == SocketState.Connected)
            {
                Megaman.RealtimeConnectionLost(_serviceName);
            }
            else
            {
                Megaman.RealtimeConnectionFailed(_serviceName);
            }

            // The keepalive of the dropped link ends; the next authorization starts a new one.
            _healTimer?.Invalidate();
            _healTimer = null;
            // The old socket is disposed before the timer is set, so the next _Connect starts with
            // no socket.
            if (_socket != null)
            {
                ((IDisposable)_socket).Dispose();
                _socket = null;
            }

            // When the timer fires it raises Connect, which Retrying hands to _Connect to build a
            // new socket.
            _retryTimer = SolrarelTimer.RegisterTimer(_retryInterval, (object o, EventArgs ea) =>
            {
                _stateMachine.ProcessEvent(SocketEvent.Connect, null);
            }, DispatcherPriority.Normal, false, true);

            // Both constants are 500 ms, so on the first retry 500 < 500 is false and every
            // reconnect waits 500 ms.
            if (_retryInterval < kMaxRetryInterval)
            {
                _retryInterval += kRetryStep;
            }

            return SocketState.Retrying;
        }
        private SocketState _Connect(SocketEvent evt, EventArgs e)
        {
            if (_cancelToken.IsCancellationRequested)
            {
                return _stateMachine.CurrentState;
            }
            try
            {
                // Each attempt attaches its four handlers to a newly created socket.
                _socket = new WebSocket(_uri);
                // Every callback locks this before feeding the state machine, keeping socket
                // threads in step with public calls and the keepalive.
                _socket.OnOpen += (object s, EventArgs ea) => { lock (this) { _stateMachine.ProcessEvent(SocketEvent.Opened, ea); } };
                _socket.OnMessage += (object s, MessageEventArgs ea) => { lock (this) { _stateMachine.ProcessEvent(SocketEvent.MessageReceived, ea); } };
                _socket.OnError += (object s, WebSocketSharp.ErrorEventArgs ea) => { lock (this) { _stateMachine.ProcessEvent(SocketEvent.Error, ea); } };
                _socket.OnClose += (object s, CloseEventArgs ea) => { lock (this) { _stateMachine.ProcessEvent(SocketEvent.Closed, ea); } };
                _socket.Origin = HttpUtilities.AdjustEndpoint("https://frontend.example");
                // ConnectAsync returns at once; the outcome arrives later as Opened, Error or
                // Closed.
                _socket.ConnectAsync();
            }
            catch (Exception ex)
            {
                Solrarel.Diagnostics.Log.Error("ActionFailed to connect to " + _serviceName + " [" + ex.Message + "].");
                // A synchronous failure goes to Idle rather than Retrying, so no reconnect follows
                // until Start is called again.
                return SocketState.Idle;
            }
            return SocketState.Connecting;
        }

        private SocketState _Authorize(SocketEvent evt, EventArgs e)
        {
            if (_cancelToken.IsCancellationRequested)
            {
                return _stateMachine.CurrentState;
            }
            // The first frame is JSON shaped like {"Headers": {"Authorization": bearer, ...}},
            // built after SetStandardHeaders has been applied to the same dictionary.
            var headers = new Dictionary<String, String>() {
                { "Authorization", HttpUtilities.BearerToken },
            };
            HttpUtilities.SetStandardHeaders(headers);
            var data = new Dictionary<String, Dictionary<String, String>>() {
                { "Headers", headers }
            };
            String json = JsonConvert.SerializeObject(data);
            // The reply arrives as the next MessageReceived, which Authorizing routes to
            // _AuthorizeResponse.
            _socket.SendAsync(json, null);
            return SocketState.Authorizing;
        }

        private SocketState _AuthorizeResponse(SocketEvent evt, EventArgs e)
        {
            if (_cancelToken.IsCancellationRequested)
            {
                return _stateMachine.CurrentState;
            }
            MessageEventArgs eventArgs = (MessageEventArgs)e;
            bool success = false;
            try
            {
                // A reply that fails to parse, or parses with any Status other than 200, counts as
                // a failed authorization.
                using (MemoryStream stream = new MemoryStream(eventArgs.RawData))
                {
                    RealtimeAuthResponse response = (RealtimeAuthResponse)new DataContractJsonSerializer(typeof(RealtimeAuthResponse)).ReadObject(stream);
                    success = (response.Status == 200);
                }
            }
            catch (Exception ex)
            {
                Solrarel.Diagnostics.Log.Debug("Caught exception while Authorize subscribe message [" + ex.Message + "]");
            }
            if (!success)
            {
                Megaman.RealtimeAuthFailed(_serviceName);
                Solrarel.Diagnostics.Log.Error("Failed to authorize client");
                // Failure stops instead of retrying, through the same _Stop used for the Stop
                // event.
                return _Stop(evt, e);
            }
            Solrarel.Diagnostics.Log.Info("Realtime client authorized");
            // The keepalive starts only here, so no keepalive frame can precede the header frame.
            _healTimer = SolrarelTimer.RegisterTimer(kHealInterval, (object o, EventArgs ea) => { _HealSocket(); }, DispatcherPriority.Normal, true, true);
            return SocketState.Connected;
        }

        private SocketState _DispatchMessage(SocketEvent evt, EventArgs e)
        {
            MessageEventArgs eventArgs = (MessageEventArgs)e;
            if (eventArgs.Data == kHealResponse)
            {
                Solrarel.Diagnostics.Log.Debug("Heal acknowledged");
            }
            else
            {
                Solrarel.Diagnostics.Log.Debug("Receieved json string " + eventArgs.Data);
                DataContractJsonSerializer deserializer = new DataContractJsonSerializer(typeof(T));
                try
                {
                    // A frame that does not parse as T is logged and dropped without leaving
                    // Connected.
                    using (MemoryStream stream = new MemoryStream(eventArgs.RawData))
                    {
                        T message = (T)deserializer.ReadObject(stream);
                        // Subscribers run later on the UI dispatcher, outside the lock held by the
                        // socket callback.
                        UIApp.CurrentApp.Dispatcher.BeginInvoke(new System.Action(() =>
                        {
                            MessageReceived?.Invoke(message);
                        }));
                    }
                }
                catch (Exception ex)
                {
                    Solrarel.Diagnostics.Log.Error("Realtime client [$" + _serviceName + "] failed with exception [" + ex.Message + "].");
                }
            }
            // Dispatching never changes state.
            return _stateMachine.CurrentState;
        }

        private void _HealSocket()
        {
            lock (this)
            {
                if (_cancelToken.IsCancellationRequested)
                {
                    return;
                }
                // The timer can fire after the link dropped; sending only on an Open socket skips
                // those ticks.
                if (_socket != null && _socket.ReadyState == WebSocketState.Open)
                {
                    Solrarel.Diagnostics.Log.Debug("Sending HEALZ");
                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(kHealRequest);
                    _socket.Send(bytes);
                }
                else
                {
                    Solrarel.Diagnostics.Log.Debug("HealSocket called for closed connection");
                }
            }
        }

        /// <summary>
        /// Cancelling first makes any in-flight handler or timer callback a no-op. The socket is
        /// then only closed here. _Closed disposes it when the Closed event arrives; with no socket
        /// no such event comes, so the client is Idle at once.
        /// </summary>
        private SocketState _Stop(SocketEvent evt, EventArgs e)
        {
            _healTimer?.Invalidate();
            _healTimer = null;
            if (_cancelTokenSource != null)
            {
                _cancelTokenSource.Cancel();
                _cancelTokenSource.Dispose();
                _cancelTokenSource = null;
            }
            if (_socket != null)
            {
                _socket.CloseAsync();
                return SocketState.Stopping;
            }
            return SocketState.Idle;
        }

        private SocketState _Closed(SocketEvent evt, EventArgs e)
        {
            // Reached only from Stopping; disposes the socket that _Stop closed and returns to
            // Idle, where Start is accepted again.
            if (_socket != null)
            {
                ((IDisposable)_socket).Dispose();
                _socket = null;
            }
            return SocketState.Idle;
        }
    }
}
