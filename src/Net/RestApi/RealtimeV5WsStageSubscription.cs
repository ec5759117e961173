/*
 * Keeps a GraphQL "stage" subscription open over a WebSocket and turns the frames it receives into
 * events. Start resets the state and connects. After a successful connect,
 * InitializeConnectionAsync sends connection_init with the credential and then start with the
 * query and variables, and it launches ReceiveAsync. Each ReceiveAsync call reads one frame and
 * then schedules the next call. The loop raises Opened and Message for stage data, re-initialises
 * when the credential expires, and raises Ended with a reason when it stops. The socket, the
 * cancellation source, the receive buffer with its byte count, and the opened flag are shared
 * across these calls and are replaced on each Start.
 */
using Solrarel.Diagnostics;
using Solrarel.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Solrarel.Net.RestApi {
   public class RealtimeV5WsStageSubscription : IRealtimeV5WsStageSubscription, IDisposable {
      private const string DisposedExceptionMessage = "This RealtimeV5WsStageSubscription object has been disposed";

      /// <summary>
      /// This is both the starting size of the receive buffer and the amount it grows by each time
      /// a partial message fills it.
      /// </summary>
      private const int ReceiveBufferChunkSize = 16000;

      /// <summary>
      /// The query is sent verbatim in every start message, together with the variables supplied by
      /// fnGetSubscriptionVariables.
      /// </summary>
      private const string SubscriptionQuery = @"subscription Stage(
                        $clientId: ID!
                        $clientType: ClientType!
                        $clientTypeForMetrics: String
                        $username: String!
                        $constrainedBaseline: Boolean
                        $viewerStreams: [StageSubscriptionViewerStreamInput!]
                        $skipStreamAllocation: Boolean
                    ) {
                        stage(
                            clientId: $clientId
                            clientType: $clientType
                            clientTypeForMetrics: $clientTypeForMetrics
                            username: $username
                            constrainedBaseline: $constrainedBaseline
                            viewerStreams: $viewerStreams
                            skipStreamAllocation: $skipStreamAllocation
                        ) {
                            error {
                                __typename
                                title
                                message
                            }
                            stage {
                                id
                                username
                                title
                                live
                                broadcastId
                                controllingClient {
                                    clientId
                                    clientType
                                }
                                feeds {
                                    id
                                    clientId
                                    clientType
                                    gameId
                                    sourceConnectionQuality
                                    capabilities
                                    role
                                    restrictions
                                    liveHost {
                                        __typename
                                        address
                                        ...on LiveHosting {
                                            volume
                                            ownerId
                                            ownerUsername
                                        }
                                    }
                                    stream {
                                        __typename
                                        id
                                        url
                                        ...on BroadcasterStream {
                                            sdpAnswer
                                        }
                                        ...on ViewerStream {
                                            sdpOffer
                                        }
                                    }
                                }
                            }
                        }
                    }";

      #region 変数

      /// <summary>
      /// This flag is set once under the lock, and after that Start throws ObjectDisposedException.
      /// </summary>
      private bool disposedValue;

      private string url;
      /// <summary>
      /// Both callbacks are called again on every initialisation, including the re-initialisation
      /// after "credential expired", so each start message uses the values current at that moment.
      /// </summary>
      private Func<string> fnGetCredentials;
      private Func<RealtimeV5StageSubscriptionVariables> fnGetSubscriptionVariables;
      private HttpHeaders requestHeaders;
      /// <summary>
      /// Each ReceiveAsync call gets its own timer of this length, so it limits the wait for a
      /// single frame, not the life of the subscription.
      /// </summary>
      private int timeoutMilliseconds;

      private ClientWebSocket ws;
      private CancellationTokenSource cancellationTokenSource;

      /// <summary>
      /// This counts the bytes of the unfinished message already held in receiveBuffer, and the
      /// next frame is written starting at this offset.
      /// </summary>
      private int receivedBytes;
      private byte[] receiveBuffer;

      /// <summary>
      /// The flag is reset by Start, so Opened fires at most once per connection, on the first
      /// stage data.
      /// </summary>
      private bool notifiedOpened;

      #endregion


      #region デストラクタ/Dispose

      public RealtimeV5WsStageSubscription(string url, Func<string> fnGetCredentials, Func<RealtimeV5StageSubscriptionVariables> fnGetSubscriptionVariables, HttpHeaders requestHeaders, int timeoutMilliseconds) {
         this.url = url.Replace("http://", "ws://").Replace("https://", "wss://");
         this.fnGetCredentials = fnGetCredentials;
         this.fnGetSubscriptionVariables = fnGetSubscriptionVariables;

         this.requestHeaders = new HttpHeaders();
         // A null argument leaves an empty header set, which Start then iterates without a null
         // check mattering.
         if (requestHeaders != null) {
            this.requestHeaders.AddRange(requestHeaders);
         }
         this.timeoutMilliseconds = timeoutMilliseconds;

         this.receivedBytes = 0;
         this.receiveBuffer = new byte[RealtimeV5WsStageSubscription.ReceiveBufferChunkSize];
      }

      /// <summary>
      /// Dispose(false) goes through the same steps as Dispose(true), because the disposing flag is
      /// not consulted.
      /// </summary>
      ~RealtimeV5WsStageSubscription() {
         Dispose(false);
      }

      public void Dispose() {
         Dispose(true);
         GC.SuppressFinalize(this);
      }

      protected virtual void Dispose(bool disposing) {
         // Start and Stop lock on the same object. Monitor locks are reentrant, so the nested Stop
         // call here does not deadlock.
         lock (this) {
            if (!disposedValue) {
               // The flag is set before cleanup, so a second Dispose call, or the finalizer after
               // an explicit Dispose, does nothing.
               disposedValue = true;

               // The token is cancelled before its source is disposed, so a pending receive ends
               // through the cancellation path, which reports CancelledByOwn.
               Stop();

               this.cancellationTokenSource?.Dispose();
               this.cancellationTokenSource = null;

               this.ws?.Dispose();
               this.ws = null;

               this.receivedBytes = 0;
            }
         }
      }
      #endregion


      #region RealtimeV5WsStageSubscription メソッド

      #region IRealtimeV5WsStageSubscription メソッド

      public event EventHandler Opened;
      public event RealtimeV5WsStageSubscriptionEndedEventHandler Ended;
      public event RealtimeV5WsStageSubscriptionMessageEventHandler Message;

      /// <summary>
      /// Calling Start again restarts the subscription. Stop cancels the previous token, which ends
      /// the old loop with CancelledByOwn, and then the old source and socket are disposed and
      /// replaced.
      /// </summary>
      public void Start() {
         lock (this) {
            if (this.disposedValue) {
               throw new ObjectDisposedException(RealtimeV5WsStageSubscription.DisposedExceptionMessage);
            }

            Stop();

            this.cancellationTokenSource?.Dispose();
            this.cancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = this.cancellationTokenSource.Token;

            this.ws?.Dispose();
            this.ws = new ClientWebSocket();
            // Only the first value of each header is set on the socket, and any further values are
            // dropped.
            if (this.requestHeaders != null) {
               foreach (var header in this.requestHeaders) {
                  this.ws.Options.SetRequestHeader(header.Name, header.Value.FirstOrDefault());
               }
            }

            // The per-connection state is cleared so that leftover bytes or the opened flag from
            // an earlier connection cannot carry over.
            this.receivedBytes = 0;
            this.notifiedOpened = false;

            // Start returns without waiting for the connection, and the continuation runs later,
            // outside the lock.
            this.ws.ConnectAsync(new Uri(this.url), cancellationToken)
            .ContinueWith((Task wsConnectTask) => {
               // On success the handshake is sent. In any other outcome the task's exception is
               // logged and Ended is raised with Unexpected.
               if (wsConnectTask.GetIsCompletedSuccessfully()) {
                  _ = InitializeConnectionAsync(cancellationToken);
               } else {
                  Log.Exception(wsConnectTask.Exception);
                  NotifyEnded(RealtimeV5WsStageSubscriptionEndedReasons.Unexpected, wsConnectTask.Exception);
               }
            });
         }
      }
      #endregion


      #region private メソッド

      /// <summary>
      /// Also called from ReceiveAsync to re-authenticate on the same socket, which is why the
      /// offset is reset here.
      /// </summary>
      private async Task InitializeConnectionAsync(CancellationToken cancellationToken) {
         this.receivedBytes = 0;

         Exception unexpectedEx = null;
         try {
            // connection_init has to go out before start, and the awaits keep the two messages in
            // that order on the socket.
            var connectionInit = GraphQLConnectionInitRequest.CreateNew(this.fnGetCredentials());
            await SendAsync(connectionInit, cancellationToken);

            var connectionStart = GraphQLConnectionStartRequest.CreateNew(this.fnGetSubscriptionVariables());
            await SendAsync(connectionStart, cancellationToken);

            // The receive loop is not awaited. From here on it reports its own failures through
            // Ended.
            _ = ReceiveAsync(cancellationToken);
         } catch (Exception ex) {
            unexpectedEx = ex;
         }

         // A throwing callback or a failed send ends the subscription with Unexpected, and no
         // receive loop is started in that case.
         if (unexpectedEx != null) {
            NotifyEnded(RealtimeV5WsStageSubscriptionEndedReasons.Unexpected, unexpectedEx);
         }
      }

      /// <summary>
      /// The common envelope for outgoing messages, serialised as {"type": ..., "payload": ...}.
      /// </summary>
      public class GraphQLRequest<Tpayload> where Tpayload : class {
         private string typeValue;
         [JsonProperty("type")]
         public string Type {
            get { return this.typeValue; }
            set {
               if (!String.Equals(value, this.typeValue)) {
                  this.typeValue = value;
               }
            }
         }

         private Tpayload payloadValue;
         [JsonProperty("payload")]
         public Tpayload Payload {
            get { return this.payloadValue; }
            set { this.payloadValue = value; }
         }
      }

      public class GraphQLRequestConnectionInitPayload {
         private string xCredentialValue;
         [JsonProperty("X-Credential")]
         public string XCredential {
            get { return this.xCredentialValue; }
            set {
               if (!String.Equals(value, this.xCredentialValue)) {
                  this.xCredentialValue = value;
               }
            }
         }
      }

      /// <summary>
      /// Produces {"type":"connection_init","payload":{"X-Credential": credential}}.
      /// </summary>
      public class GraphQLConnectionInitRequest : GraphQLRequest<GraphQLRequestConnectionInitPayload> {
         public static GraphQLConnectionInitRequest CreateNew(string credential) {
            return new GraphQLConnectionInitRequest() {
               Type = "connection_init",
               Payload = new GraphQLRequestConnectionInitPayload() {
                  XCredential = credential,
               },
            };
         }
      }

      public class GraphQLConnectionStartPayload {
         private string queryValue;
         [JsonProperty("query")]
         public string Query {
            get { return this.queryValue; }
            set {
               if (!String.Equals(value, this.queryValue)) {
                  this.queryValue = value;
               }
            }
         }

         private RealtimeV5StageSubscriptionVariables variablesValue;
         [JsonProperty("variables")]
         public RealtimeV5StageSubscriptionVariables Variables {
            get { return this.variablesValue; }
            set { this.variablesValue = value; }
         }
      }

      /// <summary>
      /// Produces {"type":"start"} with the query and variables. Null variables stay null because
      /// of the ?. operator.
      /// </summary>
      public class GraphQLConnectionStartRequest : GraphQLRequest<GraphQLConnectionStartPayload> {
         public static GraphQLConnectionStartRequest CreateNew(RealtimeV5StageSubscriptionVariables subscriptionVariables) {
            return new GraphQLConnectionStartRequest() {
               Type = "start",
               Payload = new GraphQLConnectionStartPayload() {
                  Query = SubscriptionQuery,
                  Variables = subscriptionVariables?.Clone(),
               },
            };
         }
      }
      #endregion


      /// <summary>
      /// The whole request is serialised with Json.NET, encoded as UTF-8 and sent as a single text
      /// frame with endOfMessage set to true. The call uses whatever socket ws refers to at that
      /// moment.
      /// </summary>
      private async Task SendAsync<Trequest>(Trequest request, CancellationToken cancellationToken) {
         var requestJsonString = JsonConvert.SerializeObject(request);
         var buffer = Encoding.UTF8.GetBytes(requestJsonString);
         await this.ws.SendAsync(new ArraySegment<byte>(buffer, 0, buffer.Length), WebSocketMessageType.Text, true, cancellationToken);
      }

      /// <summary>
      /// Handles exactly one frame per call. It then schedules the next call, or a
      /// re-initialisation, instead of looping, so only one chain of receives runs at a time.
      /// </summary>
      private async Task ReceiveAsync(CancellationToken cancellationToken) {
         OperationCanceledException canceledEx = null;
         Exception unexpectedEx = null;
         RealtimeV5WsStageSubscriptionCloseByServerException closedByServerEx = null;
         bool normalClose = false;

         try {
            // The linked token fires on whichever comes first, the owner's cancellation or this
            // call's timeout. The catch block below tells the two apart.
            using (var timeoutCancellationTokenSource = new CancellationTokenSource(this.timeoutMilliseconds))
            using (var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutCancellationTokenSource.Token)) {
               bool shouldRefresh = false;

               // The frame is read into the free space after the bytes already held, which lets a
               // message spread over several frames be assembled in place.
               var result = await this.ws.ReceiveAsync(new ArraySegment<byte>(this.receiveBuffer, this.receivedBytes, this.receiveBuffer.Length - this.receivedBytes), linkedTokenSource.Token);
               // A normal closure ends the loop quietly. Any other close status is thrown so that
               // it is reported as ClosedByServer with the status.
               if (result.MessageType == WebSocketMessageType.Close) {
                  if (result.CloseStatus == WebSocketCloseStatus.NormalClosure) {
                     normalClose = true;
                  } else {
                     throw new RealtimeV5WsStageSubscriptionCloseByServerException(result.CloseStatus);
                  }
               } else {
                  if (result.MessageType == WebSocketMessageType.Binary) {
                     // A binary frame reaches the general catch and ends the subscription with
                     // Unexpected.
                     throw new NotSupportedException("Server returned binary payload");
                  }

                  this.receivedBytes += result.Count;
                  if (!result.EndOfMessage) {
                     // Buffer is full but the message has not reached its end. Increase buffer size.
                     if (this.receivedBytes == this.receiveBuffer.Length) {
                        var newReceiveBuffer = new byte[this.receiveBuffer.Length + RealtimeV5WsStageSubscription.ReceiveBufferChunkSize];
                        Buffer.BlockCopy(this.receiveBuffer, 0, newReceiveBuffer, 0, this.receiveBuffer.Length);
                        this.receiveBuffer = newReceiveBuffer;
                     }
                  } else {
                     var receivedJsonString = Encoding.UTF8.GetString(this.receiveBuffer, 0, this.receivedBytes);
                     // The offset is reset before parsing so that the next message starts at the
                     // front of the buffer. The grown buffer is kept for later messages.
                     this.receivedBytes = 0;

                     var wsReceived = JObject.Parse(receivedJsonString);
                     // connection_ack, connection_error and ka frames are only logged, and frames
                     // of any other type are ignored. In every case the loop carries on.
                     string wsReceivedMessageType = wsReceived["type"].ToString();
                     if ("connection_ack" == wsReceivedMessageType) {
                        Log.Debug($"SUS connection_ack");
                     } else if ("connection_error" == wsReceivedMessageType) {
                        Log.Debug($"SUS connection_error");
                     } else if ("ka" == wsReceivedMessageType) {
                        Log.Debug($"SUS connection_ka");
                     } else if ("data" == wsReceivedMessageType) {
                        var dataMessagePayload = wsReceived["payload"] as JObject;

                        // An error whose message is exactly "credential expired" triggers a
                        // re-initialisation. Other errors are logged, and the data in the same
                        // message is still delivered.
                        var dataMessageErrors = dataMessagePayload["errors"] as JArray;
                        if (dataMessageErrors != null) {
                           var jsonConverter = new RealtimeV5ErrorJsonConverter();
                           var jsonSerializer = new JsonSerializer();
                           jsonSerializer.Converters.Add(jsonConverter);

                           foreach (var error in dataMessageErrors.ToObject<IRealtimeV5Error[]>(jsonSerializer)) {
                              if ("credential expired" == error.Message) {
                                 shouldRefresh = true;
                              } else {
                                 Log.Error($"SUS payload error: " + error.Message);
                              }
                           }
                        }

                        // Opened is raised before the first Message, so listeners see the
                        // subscription as open before any stage payload arrives.
                        if (!shouldRefresh) {
                           var stageObject = dataMessagePayload["data"]["stage"] as JObject;
                           var subscriptionStagePayload = stageObject.ToObject<RealtimeV5StageSubscriptionPayload>();
                           NotifyOpened();
                           NotifyMessage(subscriptionStagePayload);
                        }
                     }
                  }

                  // Re-initialisation sends new init and start messages with fresh credentials and
                  // starts a new receive chain, so the current chain must not schedule one of its
                  // own. The close and exception paths skip this line, which ends the chain.
                  if (shouldRefresh) {
                     _ = InitializeConnectionAsync(cancellationToken);
                  } else {
                     _ = ReceiveAsync(cancellationToken);
                  }
               }
            }
         } catch (OperationCanceledException ex) {
            canceledEx = ex;
         } catch (RealtimeV5WsStageSubscriptionCloseByServerException ex) {
            closedByServerEx = ex;
         } catch (Exception e) {
            unexpectedEx = e;
         }

         if (canceledEx != null) {
            // The owner's token is cancelled by Stop, Start or Dispose, and that is reported as
            // CancelledByOwn. If it is not cancelled, the per-call timeout must have fired.
            if (cancellationToken.IsCancellationRequested) {
               NotifyEnded(RealtimeV5WsStageSubscriptionEndedReasons.CancelledByOwn, null);
            } else {
               NotifyEnded(RealtimeV5WsStageSubscriptionEndedReasons.CancelledByTimeout, null);
            }
         } else if (closedByServerEx != null) {
            NotifyEnded(RealtimeV5WsStageSubscriptionEndedReasons.ClosedByServer, closedByServerEx);
         } else if (unexpectedEx != null) {
            NotifyEnded(RealtimeV5WsStageSubscriptionEndedReasons.Unexpected, unexpectedEx);
         } else if (normalClose) {
            // A close frame with NormalClosure status is reported with the ClosedByClient reason.
            NotifyEnded(RealtimeV5WsStageSubscriptionEndedReasons.ClosedByClient, null);
         }
      }

      /// <summary>
      /// Stop to receive messages.
      /// </summary>
      public void Stop() {
         lock (this) {
            // Only the token is cancelled here. The socket stays alive until the next Start or
            // Dispose replaces or disposes it.
            this.cancellationTokenSource?.Cancel();
         }
      }

      private void NotifyOpened() {
         // Guarded by the flag, so later stage messages on the same connection do not raise Opened
         // again.
         if (!this.notifiedOpened) {
            this.notifiedOpened = true;
            Opened?.Invoke(this, new EventArgs());
         }
      }

      private void NotifyEnded(RealtimeV5WsStageSubscriptionEndedReasons reason, Exception ex) {
         // Ended is raised on whichever thread runs the connect continuation or the receive chain,
         // not on the thread that called Start.
         Ended?.Invoke(this, new RealtimeV5WsStageSubscriptionEndedEventArgs(reason, ex));
      }

      private void NotifyMessage(RealtimeV5StageSubscriptionPayload message) {
         Message?.Invoke(this, new RealtimeV5WsStageSubscriptionMessageEventArgs(message));
      }

      private class RealtimeV5WsMessage {
         [JsonProperty("type")]
         public string Type { get; set; }
      }

      private class GraphQLDataMessagePayloadStage {
         [JsonProperty("stage")]
         public RealtimeV5StageSubscriptionPayload Stage { get; set; }
      }

      private class GraphQLDataMessagePayload {
         [JsonProperty("errors")]
         public string[] Errors { get; set; }

         [JsonProperty("data")]
         public GraphQLDataMessagePayloadStage Data { get; set; }
      }

      private class GraphQLDataMessage {
         [JsonProperty("type")]
         public string Type { get; set; }

         [JsonProperty("payload")]
         public GraphQLDataMessagePayload DataPayload { get; set; }
      }
      #endregion
   }
}
