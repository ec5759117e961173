/*
 * Keeps a local copy of a broadcast stage's details and pushes it to the realtime REST API. Most
 * changes are made on a clone, sent, and only then swapped into the live state, so a failed
 * request leaves state as it was. SetupAsync fills identifiers from the server. AddFeed and the
 * internal setters change local state only. CreateStreamsAsync sends feed SDP offers and adopts
 * the checked server reply. BeginBroadcast starts a self-rescheduling heartbeat that sends state
 * every RetryIn and merges back the cursor and title. EndBroadcastAsync marks the stage not live,
 * and Dispose cancels the heartbeat. Takeover is raised when heartbeats fail too often, or are
 * cancelled while still live.
 */
using Solrarel.Diagnostics;
using Solrarel.Net.RestApi;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Solrarel.Broadcasting {
    public class StageV4 : IStage, IDisposable {

        #region Constants
        /// <summary>
        /// Consecutive failed heartbeats after which Takeover is raised and heartbeating stops.
        /// Five failures followed by a success reset the count to zero, while a sixth failure in a
        /// row ends the loop.
        /// </summary>
        private const int MaxHeartbeatFailures = 6;
        #endregion  // Constants

        #region Events
        /// <summary>
        /// Raised only from the heartbeat path, with plain EventArgs, when it gives up or is
        /// cancelled while the broadcast is still live.
        /// </summary>
        public event EventHandler Takeover;
        #endregion  // Events

        #region Fields
        private bool disposedValue;
        /// <summary>
        /// Drives the heartbeat loop, while state.Payload.Live is what gets sent to the server.
        /// EndBroadcastAsync clears this flag before its request, so a heartbeat waking meanwhile
        /// stops instead of sending a live state.
        /// </summary>
        private bool broadcastLive;
        /// <summary>
        /// Local stage details that every request starts from by cloning. Most methods replace it
        /// wholesale after a successful call, while the heartbeat only merges cursor and title into
        /// it.
        /// </summary>
        private RealtimeV4StageDetails state;
        /// <summary>
        /// Counts heartbeat failures in a row; any successful heartbeat resets it to zero.
        /// </summary>
        private int heartbeatFailures;
        /// <summary>
        /// Cancelled and dropped by Dispose; its token is what the heartbeat checks at the start of
        /// each round.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        #endregion  // Fields

        #region Properties
        /// <summary>
        /// Guards only against a null state; a null or empty ID here is what makes
        /// CreateStreamsAsync ask the server to create a broadcast.
        /// </summary>
        public string BroadcastID => state?.Payload.BroadcastID;
        #endregion  // Properties

        #region Constructors
        /// <summary>
        /// State starts as empty details; SetupAsync is what fills in the cursor, retry interval
        /// and identifiers that later updates carry.
        /// </summary>
        public StageV4() {
            state = new RealtimeV4StageDetails();
            cancellationTokenSource = new CancellationTokenSource();
        }

        ~StageV4()
            => Dispose(false);
        #endregion  // Constructors

        #region IDisposable
        public void Dispose() {
            // Do not change this code. Put cleanup code in 'Dispose(disposing)' method
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is not consulted: both Dispose and the finalizer cancel the token
        /// once. Cancelling does not stop a heartbeat already waiting or in a request. The cancel
        /// is seen at the start of the next round, which raises Takeover if the broadcast was never
        /// ended.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!disposedValue) {
                disposedValue = true;
                cancellationTokenSource?.Cancel();
                cancellationTokenSource?.Dispose();
                cancellationTokenSource = null;
            }
        }
        #endregion  // IDisposable

        #region IStage
        /// <summary>
        /// Marks the broadcast live locally and starts the first heartbeat at once, without a
        /// delay. The returned task is not awaited, so this returns as soon as the heartbeat
        /// reaches its first await. The live flag reaches the server with that first heartbeat.
        /// </summary>
        public void BeginBroadcast() {
            broadcastLive = true;
            state.Payload.Live = true;
            
            HeartbeatAsync(false, cancellationTokenSource.Token);
        }

        /// <summary>
        /// Runs the async version on the thread pool and blocks until it finishes, so its awaits do
        /// not need the caller's synchronization context. Failures surface from Wait wrapped in an
        /// AggregateException.
        /// </summary>
        public void EndBroadcast() {
            Task.Run(async () => {
                await EndBroadcastAsync();
            }).Wait();
        }

        /// <summary>
        /// Does nothing unless the local state is live, so a second call, or one before
        /// BeginBroadcast, sends no request. The reply is not used. The clone becomes state only
        /// after the update returns, so if it throws, state stays live and a retry resends it.
        /// </summary>
        public async Task EndBroadcastAsync() {
            if (state.Payload.Live) {
                // Cleared before the request and not restored on failure, so the heartbeat stops
                // even if the update throws.
                broadcastLive = false;

                // Clones state to modifiedState
                RealtimeV4StageDetails modifiedState = state.Clone();

                // Set modifiedState to retire (not live anymore)
                modifiedState.Payload.Live = false;

                modifiedState.ClearFeeds();

                await RealtimeApi.UpdateStageV4Async(
                    username: solrarel.SolrarelUser.User.Username,
                    modifiedState,
                    accessToken: solrarel.SolrarelUser.AccessToken,
                    credential: solrarel.SolrarelUser.Credential,
                    noRetries: 3
                );

                // Update local state
                // Keeps a newer cursor that a heartbeat stored in the meantime.
                modifiedState.Cursor = state.Cursor;
                state = modifiedState;
            }
        }

        /// <summary>
        /// Copies the server's values into the existing state rather than replacing it, so feeds
        /// already added to state are kept.
        /// </summary>
        public async Task SetupAsync(string broadcastTitle) {
            // Automatically sets state.Payload.Title
            // Automatically sets state.Payload.BroadcastID if not null/empty
            RealtimeV4StageDetails resp = await RealtimeApi.SetupStageV4Async(
                username: solrarel.SolrarelUser.User.Username,
                accessToken: solrarel.SolrarelUser.AccessToken,
                credential: solrarel.SolrarelUser.Credential,
                2
            );
            state.Cursor = resp.Cursor;
            // RetryIn is the delay every heartbeat after the first waits before sending.
            state.RetryIn = resp.RetryIn;
            state.Payload.ID = resp.Payload.ID;
            state.Payload.Username = resp.Payload.Username;
            state.Payload.Title = broadcastTitle;
            if (!string.IsNullOrEmpty(resp.Payload.BroadcastID)) {
                state.Payload.BroadcastID = resp.Payload.BroadcastID;
            }
        }

        /// <summary>
        /// Sends every feed's SDP offer in one update and adopts the whole server reply as state
        /// only after checking it, so any throw leaves state without the offers. The sequence is
        /// enumerated twice, once to set offers and once to validate answers, so it must yield the
        /// same feeds both times.
        /// </summary>
        public async Task CreateStreamsAsync(System.Collections.Generic.IEnumerable<StageFeedStreamSessionDescription> streamSessionDescriptions) {
            RealtimeV4StageDetails stateForRequest = state.Clone();
            foreach (var streamSessionDescription in streamSessionDescriptions) {
                // False from the setter means the feed ID is not in state, e.g. a feed not created
                // through AddFeed; the call then fails before any request is made.
                if (!stateForRequest.SetFeedSdpOffer(streamSessionDescription.Feed.ID, streamSessionDescription.SdpOffer)) {
                    throw new Exception($"Failed to set SDP offer for {streamSessionDescription.Feed.ID}");
                }
            }

            // With no broadcast yet, the same request also asks for one to be created.
            if (string.IsNullOrEmpty(BroadcastID)) {
                stateForRequest.SetUpsertBroadcast(true);
            }
            // Captured before the request so a reply that omits the ID can fall back to the one
            // already held.
            string retainedBroadcastID = BroadcastID;
            RealtimeV4StageDetails details = await RealtimeApi.UpdateStageV4Async(
                username: solrarel.SolrarelUser.User.Username,
                details: stateForRequest,
                accessToken: solrarel.SolrarelUser.AccessToken,
                credential: solrarel.SolrarelUser.Credential,
                noRetries: 2
            );
            // Fails only when neither the reply nor local state has an ID. For example, a blank
            // reply ID with "b1" retained keeps "b1" below.
            if (string.IsNullOrEmpty(details.Payload?.BroadcastID) && string.IsNullOrEmpty(retainedBroadcastID)) {
                throw new Exception("Reyes returned no BroadcastID");
            }
            if (string.IsNullOrEmpty(details.Payload.BroadcastID)) {
                Log.Debug("*** Reyes returned null/blank BroadcastID during setup");
                details.Payload.BroadcastID = retainedBroadcastID;
            }
            // Feeds are required because the validation below looks up each requested feed's
            // stream in the reply.
            if (details.Payload?.Feeds == null) {
                throw new Exception("Reyes returned no feeds in response");
            }

            // Each requested feed needs a stream with an ID, a URL and an SDP answer; the first
            // missing one aborts with that feed's ID in the message.
            Action<string, RealtimeV4StagePayloadFeedStreamDetails> validateStreamFieldsOrThrow = (name, s) => {
                if (s == null) {
                    throw new Exception($"Reyes stream is null for {name} feed");
                }
                if (string.IsNullOrEmpty(s.ID)) {
                    throw new Exception($"Reyes returned empty stream id for {name} feed");
                }
                if (string.IsNullOrEmpty(s.Url)) {
                    throw new Exception($"Reyes returned empty stream url for {name} feed");
                }
                if (string.IsNullOrEmpty(s.SdpAnswer)) {
                    throw new Exception($"Reyes returned empty stream SdpAnswer for {name} feed");
                }
            };
            foreach (var streamSessionDescription in streamSessionDescriptions) {
                var streamDetails = details.GetStreamDetailsForFeed(streamSessionDescription.Feed.ID);
                validateStreamFieldsOrThrow(streamSessionDescription.Feed.ID, streamDetails);
            }

            // Update current stage state with session descriptions and server reply (which contains remote description)
            state = details;
        }

        /// <summary>
        /// Adds the feed to local state only, owned by the client recorded in state. No request is
        /// made, so the server learns of the feed with the next update built from state. The
        /// returned wrapper holds this stage and the new feed ID.
        /// </summary>
        public IStageFeed AddFeed(bool isPrimary) {
            string newFeedID = state.AddFeed(state.Client.ID, state.Client.Type, isPrimary);
            return new StageV4Feed(this, newFeedID);
        }

        /// <summary>
        /// Same blocking pattern as EndBroadcast, as are UpdateGame and QuitGame.
        /// </summary>
        public void AddGame(string gameFeedID, string gameID) {
            Task.Run(async () => {
                await AddGameAsync(gameFeedID, gameID);
            }).Wait();
        }

        /// <summary>
        /// Unlike SetGame, this sends the change and makes the game feed primary. The reply is
        /// ignored, and the sent clone becomes state only if the update does not throw.
        /// </summary>
        private async Task AddGameAsync(string gameFeedID, string gameID) {
            // Clones state to modifiedState
            RealtimeV4StageDetails modifiedState = state.Clone();

            // Set modifiedState with game fields
            modifiedState.SetFeedContentToGame(gameFeedID, gameID);
            modifiedState.SetAudioEnabledOnFeed(gameFeedID, true);
            modifiedState.SetVideoEnabledOnFeed(gameFeedID, true);

            // Always update primary feed because
            // this is an existing feed that we want to update to primary
            modifiedState.MarkFeedAsPrimaryV4(gameFeedID);

            // Update solrarel
            await RealtimeApi.UpdateStageV4Async(
                username: solrarel.SolrarelUser.User.Username,
                details: modifiedState,
                accessToken: solrarel.SolrarelUser.AccessToken,
                credential: solrarel.SolrarelUser.Credential,
                noRetries: 1
            );

            // Update state (no exception thrown)
            // Keeps a newer cursor that a heartbeat stored in the meantime.
            modifiedState.Cursor = state.Cursor;
            state = modifiedState;
        }

        /// <summary>
        /// Changes local state only, with no request and no change of primary feed; the next update
        /// built from state carries it.
        /// </summary>
        public void SetGame(string gameFeedID, string gameID) {
            // Update StageDetails
            state.SetFeedContentToGame(gameFeedID, gameID);
            state.SetAudioEnabledOnFeed(gameFeedID, true);
            state.SetVideoEnabledOnFeed(gameFeedID, true);
        }

        public void UpdateGame(string gameFeedID, string gameID) {
            Task.Run(async () => {
                await UpdateGameAsync(gameFeedID, gameID);
            }).Wait();
        }

        /// <summary>
        /// Only the feed's content changes; its audio, video and primary settings are sent as they
        /// stand.
        /// </summary>
        private async Task UpdateGameAsync(string gameFeedID, string gameID) {
            // Clones state to modifiedState
            RealtimeV4StageDetails modifiedState = state.Clone();

            modifiedState.SetFeedContentToGame(gameFeedID, gameID);

            // Update solrarel
            await RealtimeApi.UpdateStageV4Async(
                username: solrarel.SolrarelUser.User.Username,
                details: modifiedState,
                accessToken: solrarel.SolrarelUser.AccessToken,
                credential: solrarel.SolrarelUser.Credential,
                noRetries: 1
            );

            // Update state (no exception thrown)
            // Keeps a newer cursor that a heartbeat stored in the meantime.
            modifiedState.Cursor = state.Cursor;
            state = modifiedState;
        }

        public void QuitGame(string gameFeedID, string cameraFeedID) {
            Task.Run(async () => {
                await QuitGameAsync(gameFeedID, cameraFeedID);
            }).Wait();
        }

        /// <summary>
        /// Turns the game feed off and makes the camera feed primary. Unlike the other game calls,
        /// the server reply itself replaces state.
        /// </summary>
        private async Task QuitGameAsync(string gameFeedID, string cameraFeedID) {
            // Clones state to modifiedState
            RealtimeV4StageDetails modifiedState = state.Clone();

            modifiedState.SetFeedContentToNull(gameFeedID);
            modifiedState.SetAudioEnabledOnFeed(gameFeedID, false);
            modifiedState.SetVideoEnabledOnFeed(gameFeedID, false);

            // Always update primary feed because
            // this is an existing feed that we want to update to primary
            modifiedState.MarkFeedAsPrimaryV4(cameraFeedID);

            // Update solrarel
            state = await RealtimeApi.UpdateStageV4Async(
                username: solrarel.SolrarelUser.User.Username,
                details: modifiedState,
                accessToken: solrarel.SolrarelUser.AccessToken,
                credential: solrarel.SolrarelUser.Credential,
                noRetries: 1
            );
        }

        /// <summary>
        /// These three pass through to whichever state object is current at call time and change
        /// local state only.
        /// </summary>
        internal IStageFeedStreamDetails GetStreamDetailsForFeed(string feedID)
            => state.GetStreamDetailsForFeed(feedID);

        internal void SetAudioEnabledOnFeed(string feedID, bool value)
            => state.SetAudioEnabledOnFeed(feedID, value);

        internal void SetVideoEnabledOnFeed(string feedID, bool value)
            => state.SetVideoEnabledOnFeed(feedID, value);
        #endregion  // IStage

        #region Internals
        /// <summary>
        /// One heartbeat round: optionally wait RetryIn, send a clone of state with the current
        /// broadcast title, then schedule the next round by calling itself with a delay. The next
        /// call is not awaited, so the chain ends only by returning. That happens on cancellation,
        /// when the broadcast is no longer live, or on reaching the failure limit.
        /// </summary>
        private async Task HeartbeatAsync(bool withDelay, CancellationToken cancellationToken) {
            // Checked only at the start of a round; the delay below is not given the token, so a
            // cancel takes effect after the current wait and request.
            if (cancellationToken.IsCancellationRequested) {
                // We're done heartbeating; this is the final float (likely broadcast end), I(*) -should- notify that I'm done.
                // (*) ( https://en.wikipedia.org/wiki/I,_Rigoletto )
                if (broadcastLive == true) {
                    NotifyTakeover();
                }
                return;
            }

            // Make a clone of the state and modify it
            bool failed = true;
            try {
                if (withDelay) {
                    await Task.Delay(state.RetryIn);
                }

                // Returns before any failure is counted, so ending the broadcast during the wait
                // stops the loop quietly.
                if (!broadcastLive) {
                    return;
                }

                RealtimeV4StageDetails modifiedState = state.Clone();
                modifiedState.Payload.Title = solrarel.Broadcast.Name;// Update title from latest (potentially user -set- -changed- but either way, whatever solrarel is displaying is what we will use)

                // Update Solrarel
                var newState = await RealtimeApi.UpdateStageV4Async(
                    username: solrarel.SolrarelUser.User.Username,
                    details: modifiedState,
                    accessToken: solrarel.SolrarelUser.AccessToken,
                    credential: solrarel.SolrarelUser.Credential,
                    noRetries: 1
                );

                failed = false;
                // Only cursor and title are merged, so local changes made during the request, such
                // as feed or game edits, are not overwritten by the reply.
                state.Cursor = newState.Cursor;
                state.Payload.Title = newState.Payload.Title;
            } catch (TaskCanceledException) {
            } catch (Exception ex) {
                Log.Exception(ex);
            }

            if (failed) {
                // Pre-increment, so the sixth consecutive failure raises Takeover and returns
                // without scheduling another round. Cancelled requests and thrown errors both
                // count as failures.
                if (MaxHeartbeatFailures == (++heartbeatFailures)) {
                    NotifyTakeover();
                    return;
                }
            } else {
                heartbeatFailures = 0;
            }

            HeartbeatAsync(true, cancellationToken);
        }

        public void UpdateStreamConnectionQuality(string streamID, string connectionQuality) {
            // Don't need to do anything in reyes
        }

        /// <summary>
        /// Raises this object's Takeover event.
        /// </summary>
        private void NotifyTakeover() {
            Takeover?.Invoke(this, new EventArgs());
        }
        #endregion  // Internals
    }
}
