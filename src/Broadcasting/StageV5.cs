/*
 * Adapts a broadcast stage to the RealtimeApi V5 calls. Feeds are first registered locally through
 * AddFeed, then CreateStreamsAsync attaches SDP offers, adds each feed on the server, starts the
 * broadcast and stores the stream returned for each feed. Game, audio, video and
 * connection-quality changes edit the cached feed input in feedDict and resend it with
 * UpdateFeedV5Async; SetGame, UpdateGame and the setters send only while isLive, while AddGame and
 * QuitGame always send. A background heartbeat thread, started by BeginBroadcast and stopped by
 * EndBroadcast or Dispose, holds a websocket subscription, syncs the title and raises Takeover.
 * StageV5Feed forwards each call to its stage by feed ID.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Solrarel.Diagnostics;
using Solrarel.Helpers;
using Solrarel.Net.RestApi;

namespace Solrarel.Broadcasting
{
	public class StageV5 : IStage
	{
		// Tweakable constants
		const int MaxHeartbeatFailures = 6;

		/// <summary>
		/// Set before cleanup so that Dispose and the finalizer run the cleanup at most once.
		/// </summary>
		bool disposedValue;
		/// <summary>
		/// Generated once per instance and sent with every API call and the heartbeat subscription.
		/// </summary>
		string clientID;
		RealtimeV5ClientType clientType;
		string broadcastID;
		string broadcastTitle;
		/// <summary>
		/// Written by the UpdateTitleAsync continuation and read by the heartbeat loop, which may
		/// run on different threads.
		/// </summary>
		volatile bool titleChanged;
		/// <summary>
		/// Set only from the StartBroadcastV5Async reply; until then game, capability and quality
		/// updates stay local and EndBroadcastAsync sends no stop request.
		/// </summary>
		bool isLive;
		/// <summary>
		/// Keyed by V5-format feed ID; each entry holds the input resent on updates and the stream
		/// the server returned.
		/// </summary>
		Dictionary<string,FeedState> feedDict;
		/// <summary>
		/// Stays null unless InitializeTraceForDebugging ran; every use goes through ?. so tracing
		/// is optional.
		/// </summary>
		FileTrace apiTrace;

		// Heartbeat thread
		ManualResetEvent heartbeatQuitRE;
		Thread heartbeatThread;
		/// <summary>
		/// Shared between the heartbeat loop, which increments it per subscription, and the message
		/// handler, which resets it.
		/// </summary>
		int heartbeatFailures;

		/// <summary>
		/// Dispose cancels and disposes it when it is set.
		/// </summary>
		CancellationTokenSource cancellationTokenSource;

		// Events (bubbled to parents)
		public event EventHandler Takeover;

		// Properties
		public string BroadcastID => broadcastID;

		/// <summary>
		/// No server call or thread starts here; the title stays empty until SetupAsync stores one.
		/// </summary>
		public StageV5()
		{
			clientID = UuidHelpers.NewRealtimeV5Uuid();
			clientType = RealtimeV5ClientType.LUCIO;
			broadcastTitle = "";
			titleChanged = false;
			feedDict = new();
		}

		/// <summary>
		/// Conditional("DEBUG") removes calls to this method from non-DEBUG builds, so apiTrace
		/// remains null there.
		/// </summary>
		[Conditional("DEBUG")]
		void InitializeTraceForDebugging()
		{
			var configDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".solrarel");
			apiTrace = new(Path.Combine(configDir, "stagev5-trace.txt"));
		}

		/// <summary>
		/// Uses the same cleanup path as Dispose; the disposing flag is not consulted.
		/// </summary>
		~StageV5()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				disposedValue = true;

				// May block for up to five seconds while joining the heartbeat thread.
				StopHeartbeat();
				cancellationTokenSource?.Cancel();
				cancellationTokenSource?.Dispose();
				cancellationTokenSource = null;
				apiTrace?.Dispose();
				apiTrace = null;
			}
		}

		/// <summary>
		/// Only starts the heartbeat; the server broadcast itself starts in CreateStreamsAsync.
		/// </summary>
		public void BeginBroadcast()
		{
			StartHeartbeat();
		}

		public void EndBroadcast()
		{
			// Runs the async version on the thread pool and blocks, so its continuations need no
			// free caller context; failures surface as AggregateException.
			Task.Run(async () => await EndBroadcastAsync()).Wait();

		}

		public async Task EndBroadcastAsync()
		{
			// The heartbeat stops first so the server reporting the stage not live after the stop
			// request cannot raise Takeover.
			StopHeartbeat();
			if (isLive)
			{
				var payload = await RealtimeApi.StopBroadcastV5Async(clientID, default, solrarel.SolrarelUser.AccessToken, solrarel.SolrarelUser.Credential);
				apiTrace?.WriteJson("<= EndBroadcastAsync", payload);
			}
		}

		public async Task SetupAsync(string broadcastTitle)
		{
			this.broadcastTitle = broadcastTitle;
			// Completes synchronously; the method has no awaitable work.
			await Task.FromResult(0);
		}

		/// <summary>
		/// Expects AddFeed to have created one PRIMARY and one SECONDARY feed whose IDs match the
		/// descriptions once converted to V5 form.
		/// </summary>
		public async Task CreateStreamsAsync(IEnumerable<StageFeedStreamSessionDescription> streamSessionDescriptions)
		{
			// Find the primary and secondary feed states
			var primaryFeedState = feedDict.Values.Where(x => x.Input.Role == RealtimeV5Role.PRIMARY).FirstOrDefault();
			var secondaryFeedState = feedDict.Values.Where(x => x.Input.Role == RealtimeV5Role.SECONDARY).FirstOrDefault();

			// Fill in SDP Offers in the feed inputs since they were unknown when we created this v5 stage adapter
			var primarySSD = streamSessionDescriptions.Where(x => primaryFeedState.Input.ID == UuidHelpers.RealtimeV4ToRealtimeV5(x.Feed.ID)).FirstOrDefault();
			var secondarySSD = streamSessionDescriptions.Where(x => secondaryFeedState.Input.ID == UuidHelpers.RealtimeV4ToRealtimeV5(x.Feed.ID)).FirstOrDefault();

			// Fixes the order primary then secondary, whatever order the descriptions arrived in.
			var sortedSSDs = new List<StageFeedStreamSessionDescription>();
			sortedSSDs.Add(primarySSD);
			sortedSSDs.Add(secondarySSD);

			// Add Feeds
			foreach (var ssd in sortedSSDs)
			{
				var realtimeV5ID = UuidHelpers.RealtimeV4ToRealtimeV5(ssd.Feed.ID);
				feedDict.TryGetValue(realtimeV5ID, out var feedState);
				// Resets the cached input before AddFeedV5Async: no game, default quality, no
				// viewer stream and volume 1.0.
				feedState.Input.ID = realtimeV5ID;
				feedState.Input.Game = null;
				feedState.Input.SourceConnectionQuality = default;
				feedState.Input.SdpOffer = ssd.SdpOffer;
				feedState.Input.ViewerStream = null;
				feedState.Input.Volume = 1.0;
				var payload = await RealtimeApi.AddFeedV5Async(clientID, clientType, feedState.Input, solrarel.SolrarelUser.AccessToken, solrarel.SolrarelUser.Credential);
				apiTrace?.WriteApiJson($"{nameof(RealtimeApi.AddFeedV5Async)}({feedState.ID})@{nameof(CreateStreamsAsync)}", feedState.Input, payload);
				// Clears the offer after sending so later UpdateFeedV5Async calls with this input
				// do not carry it again.
				feedState.Input.SdpOffer = null;
			}

			// Start broadcast
			var sbp = await RealtimeApi.StartBroadcastV5Async(clientID, clientType, broadcastTitle, solrarel.SolrarelUser.AccessToken, solrarel.SolrarelUser.Credential);
			apiTrace?.WriteJson("StartBroadcastV5Async@CreateStreamsAsync", sbp);
			broadcastID = sbp.Stage?.BroadcastID;
			// A reply without a stage leaves broadcastID null and isLive false.
			isLive = sbp.Stage?.Live ?? false;

			// Validates the feed returned for each stream
			Action<string, RealtimeV5Feed> feedChecker = (name, s) =>
			{
				// A missing feed, or a stream lacking ID, URL or SDP answer, throws and aborts
				// this method after the broadcast already started.
				if (s == null)
				{
					throw new Exception($"Reyes stream is null for {name} feed");
				}
				var reyesStream = s.Stream as RealtimeV5BroadcasterStream;
				if (string.IsNullOrEmpty(reyesStream.ID))
				{
					throw new Exception($"Reyes returned empty stream id for {name} feed");
				}
				if (string.IsNullOrEmpty(reyesStream.Url))
				{
					throw new Exception($"Reyes returned empty stream url for {name} feed");
				}
				if (string.IsNullOrEmpty(reyesStream.SdpAnswer))
				{
					throw new Exception($"Reyes returned empty stream SdpAnswer for {name} feed");
				}
			};

			// Fill out data in stream objects
			foreach (var ssd in sortedSSDs)
			{
				var feedID = UuidHelpers.RealtimeV4ToRealtimeV5(ssd.Feed.ID);
				// The server feed is matched by V5 ID, while the V4 ID is passed on for error
				// messages.
				var s = sbp.Stage.Feeds.Where(x => x.ID == feedID).FirstOrDefault();
				feedChecker(ssd.Feed.ID, s);
				// Stored here so GetStreamDetailsForFeed and UpdateStreamConnectionQuality can
				// find it later.
				feedDict[feedID].BroadcasterStream = s.Stream as RealtimeV5BroadcasterStream;
			}
		}

		/// <summary>
		/// Registers the feed locally only, with an empty capability list; nothing is sent until
		/// CreateStreamsAsync.
		/// </summary>
		public IStageFeed AddFeed(bool isPrimary)
		{
			var feedID = UuidHelpers.NewRealtimeV5Uuid();
			var feedState = new FeedState
			{
				ID = feedID,
				Input = new RealtimeV5FeedInput
				{
					ID = feedID,
					Capabilities = GetNullFeedCapabilities(),
					Role = isPrimary ? RealtimeV5Role.PRIMARY : RealtimeV5Role.SECONDARY,
				},
				BroadcasterStream = null
			};
			feedDict.Add(feedID, feedState);
			return new StageV5Feed(this, feedID);
		}

		public void AddGame(string gameFeedID, string gameID)
		{
			Task.Run(async () => await AddGameAsync(gameFeedID, gameID)).Wait();
		}

		/// <summary>
		/// Promotes the game feed to PRIMARY with audio and video and sends it regardless of
		/// isLive, then checks the reply to see whether the server demoted the other feed.
		/// </summary>
		async Task AddGameAsync(string gameFeedID, string gameID)
		{
			var v5GameFeedID = UuidHelpers.RealtimeV4ToRealtimeV5(gameFeedID);
			// With the two feeds this stage holds, the first key other than the game feed is the
			// camera feed.
			var v5CameraFeedID = feedDict.Keys.Where(x => x != v5GameFeedID).FirstOrDefault();

			feedDict.TryGetValue(v5GameFeedID, out var gameFeedState);
			// An empty gameID yields the default, null, game.
			gameFeedState.Input.Game = string.IsNullOrEmpty(gameID) ? default : new() { ID = gameID };
			gameFeedState.Input.Capabilities = new RealtimeV5Capability[]
			{
				RealtimeV5Capability.AUDIO,
				RealtimeV5Capability.VIDEO
			};
			gameFeedState.Input.Role = RealtimeV5Role.PRIMARY;
			var updateFeedGameUP = await RealtimeApi.UpdateFeedV5Async(clientID, clientType, gameFeedState.Input, solrarel.SolrarelUser.AccessToken, solrarel.SolrarelUser.Credential);
			apiTrace?.WriteApiJson($"{nameof(RealtimeApi.UpdateFeedV5Async)}({v5GameFeedID})@{nameof(AddGameAsync)}", gameFeedState.Input, updateFeedGameUP);

			var updateFeedCameraRS = updateFeedGameUP.Stage.Feeds.Where(x => x.ID == v5CameraFeedID).FirstOrDefault();
			feedDict.TryGetValue(v5CameraFeedID, out var cameraFeedState);
			// The cached camera role is still PRIMARY here, so an equal role in the reply means
			// the server did not demote it; the local role becomes SECONDARY either way.
			if (updateFeedCameraRS.Role == cameraFeedState.Input.Role)
			{
				Log.Error(
					$"Expected: Camera feed secondary role, Actual: Camera feed remained primary");
			}
			cameraFeedState.Input.Role = RealtimeV5Role.SECONDARY;
		}

		public void SetGame(string gameFeedID, string gameID)
		{
			Task.Run(async () => await SetGameAsync(gameFeedID, gameID)).Wait();
		}

		/// <summary>
		/// An empty gameID clears the game and capabilities; otherwise the game is set with audio
		/// and video, and the role is left unchanged.
		/// </summary>
		async Task SetGameAsync(string gameFeedID, string gameID)
		{
			var v5GameFeedID = UuidHelpers.RealtimeV4ToRealtimeV5(gameFeedID);

			feedDict.TryGetValue(v5GameFeedID, out var gameFeedState);
			if (string.IsNullOrEmpty(gameID))
			{
				gameFeedState.Input.Game = null;
				gameFeedState.Input.Capabilities = GetNullFeedCapabilities();
			}
			else
			{
				gameFeedState.Input.Game = new() { ID = gameID };
				gameFeedState.Input.Capabilities = new RealtimeV5Capability[]
				{
					RealtimeV5Capability.AUDIO,
					RealtimeV5Capability.VIDEO
				};
			}

			// SetGame doesn't appear to change the role of the stream
			if (isLive)
			{
				var updateFeedUP = await RealtimeApi.UpdateFeedV5Async(clientID, clientType, gameFeedState.Input, solrarel.SolrarelUser.AccessToken, solrarel.SolrarelUser.Credential);
				// Traces the whole FeedState, not only the input that was sent.
				apiTrace?.WriteApiJson($"{nameof(RealtimeApi.UpdateFeedV5Async)}({v5GameFeedID})@{nameof(SetGameAsync)}", gameFeedState, updateFeedUP);
			}
		}

		/// <summary>
		/// Returns an empty array rather than null, so the server receives an empty capability
		/// list.
		/// </summary>
		static RealtimeV5Capability[] GetNullFeedCapabilities()
		{
			return System.Array.Empty<RealtimeV5Capability>();
		}

		public void UpdateGame(string gameFeedID, string gameID)
		{
			Task.Run(async () => await UpdateGameAsync(gameFeedID, gameID)).Wait();
		}

		/// <summary>
		/// Same steps as SetGameAsync; only the trace label differs.
		/// </summary>
		async Task UpdateGameAsync(string gameFeedID, string gameID)
		{
			var v5GameFeedID = UuidHelpers.RealtimeV4ToRealtimeV5(gameFeedID);

			feedDict.TryGetValue(v5GameFeedID, out var gameFeedState);
			if (string.IsNullOrEmpty(gameID))
			{
				gameFeedState.Input.Game = null;
				gameFeedState.Input.Capabilities = GetNullFeedCapabilities();
			}
			else
			{
				gameFeedState.Input.Game = new() { ID = gameID };
				gameFeedState.Input.Capabilities = new RealtimeV5Capability[]
				{
					RealtimeV5Capability.AUDIO,
					RealtimeV5Capability.VIDEO
				};
			}

			// UpdateGame doesn't appear to change the role of the stream
			if (isLive)
			{
				var updateFeedUP = await RealtimeApi.UpdateFeedV5Async(clientID, clientType, gameFeedState.Input, solrarel.SolrarelUser.AccessToken, solrarel.SolrarelUser.Credential);
				apiTrace?.WriteApiJson($"{nameof(RealtimeApi.UpdateFeedV5Async)}({v5GameFeedID})@{nameof(UpdateGameAsync)}", gameFeedState, updateFeedUP);
			}
		}

		public void QuitGame(string gameFeedID, string cameraFeedID)
		{
			Task.Run(async () => await QuitGameAsync(gameFeedID, cameraFeedID)).Wait();
		}

		/// <summary>
		/// Promotes the camera first, then checks the reply for the game feed, then sends the game
		/// feed with game cleared, no capabilities and SECONDARY role; both updates are sent
		/// regardless of isLive.
		/// </summary>
		async Task QuitGameAsync(string gameFeedID, string cameraFeedID)
		{
			var v5GameFeedID = UuidHelpers.RealtimeV4ToRealtimeV5(gameFeedID);
			var v5CameraFeedID = UuidHelpers.RealtimeV4ToRealtimeV5(cameraFeedID);

			feedDict.TryGetValue(v5CameraFeedID, out var cameraFeedState);
			cameraFeedState.Input.Role = RealtimeV5Role.PRIMARY;
			var updateFeedCameraUP = await RealtimeApi.UpdateFeedV5Async(clientID, clientType, cameraFeedState.Input, solrarel.SolrarelUser.AccessToken, solrarel.SolrarelUser.Credential);
			apiTrace?.WriteApiJson($"{nameof(RealtimeApi.UpdateFeedV5Async)}({v5CameraFeedID})@{nameof(QuitGameAsync)}", cameraFeedState.Input, updateFeedCameraUP);

			feedDict.TryGetValue(v5GameFeedID, out var gameFeedState);
			var updateFeedGameRS = updateFeedCameraUP.Stage.Feeds.Where(x => x.ID == v5GameFeedID).FirstOrDefault();
			// The cached game role is still PRIMARY at this point, so an equal role in the reply
			// means the server kept the game primary.
			if (updateFeedGameRS.Role == gameFeedState.Input.Role)
			{
				Log.Error(
					$"Expected: Game feed secondary role, Actual: Game feed remained primary");
			}
			gameFeedState.Input.Game = null;
			gameFeedState.Input.Capabilities = GetNullFeedCapabilities();
			gameFeedState.Input.Role = RealtimeV5Role.SECONDARY;
			var updateFeedGameUP = await RealtimeApi.UpdateFeedV5Async(clientID, clientType, gameFeedState.Input, solrarel.SolrarelUser.AccessToken, solrarel.SolrarelUser.Credential);
			apiTrace?.WriteApiJson($"{nameof(RealtimeApi.UpdateFeedV5Async)}({v5GameFeedID})@{nameof(QuitGameAsync)}", gameFeedState.Input, updateFeedGameUP);
		}

		// The following are called from the feed adapter
		internal IStageFeedStreamDetails GetStreamDetailsForFeed(string feedID)
		{
			// Yields the stream stored by CreateStreamsAsync, which is null before that call.
			var v5FeedID = UuidHelpers.RealtimeV4ToRealtimeV5(feedID);
			var v = feedDict.Where(x => x.Key == v5FeedID).FirstOrDefault().Value;
			return v.BroadcasterStream;
		}

		/// <summary>
		/// Rebuilds the capability list, adding AUDIO once or removing it while keeping the rest;
		/// for example [AUDIO, VIDEO] with false becomes [VIDEO], and [AUDIO] with false becomes
		/// the empty array.
		/// </summary>
		internal void SetAudioEnabledOnFeed(string feedID, bool value)
		{
			var v5FeedID = UuidHelpers.RealtimeV4ToRealtimeV5(feedID);
			feedDict.TryGetValue(v5FeedID, out var feedState);
			var cl = new List<RealtimeV5Capability>();
			if (feedState.Input.Capabilities != null)
			{
				cl.AddRange(feedState.Input.Capabilities);
			}
			if (value)
			{
				if (!cl.Contains(RealtimeV5Capability.AUDIO))
				{
					cl.Add(RealtimeV5Capability.AUDIO);
				}
			}
			else
			{
				if (cl.Contains(RealtimeV5Capability.AUDIO))
				{
					cl.Remove(RealtimeV5Capability.AUDIO);
				}
			}
			if (cl.Count == 0)
			{
				feedState.Input.Capabilities = GetNullFeedCapabilities();
			}
			else
			{
				feedState.Input.Capabilities = cl.ToArray();
			}
			MutateFeedIfLive(feedState);
		}

		/// <summary>
		/// Mirrors SetAudioEnabledOnFeed for VIDEO; for example an empty list with true becomes
		/// [VIDEO].
		/// </summary>
		internal void SetVideoEnabledOnFeed(string feedID, bool value)
		{
			var v5FeedID = UuidHelpers.RealtimeV4ToRealtimeV5(feedID);
			feedDict.TryGetValue(v5FeedID, out var feedState);
			var cl = new List<RealtimeV5Capability>();
			if (feedState.Input.Capabilities != null)
			{
				cl.AddRange(feedState.Input.Capabilities);
			}
			if (value)
			{
				if (!cl.Contains(RealtimeV5Capability.VIDEO))
				{
					cl.Add(RealtimeV5Capability.VIDEO);
				}
			}
			else
			{
				if (cl.Contains(RealtimeV5Capability.VIDEO))
				{
					cl.Remove(RealtimeV5Capability.VIDEO);
				}
			}
			if (cl.Count == 0)
			{
				feedState.Input.Capabilities = GetNullFeedCapabilities();
			}
			else
			{
				feedState.Input.Capabilities = cl.ToArray();
			}
			MutateFeedIfLive(feedState);
		}

		private void MutateFeedIfLive(FeedState feedState)
		{
			// Blocks the caller until the update finishes; a failing call surfaces as
			// AggregateException.
			Task.Run(async () => await MutateFeedIfLiveAsync(feedState)).Wait();
		}

		private async Task MutateFeedIfLiveAsync(FeedState feedState)
		{
			if (isLive)
			{
				// The reply is neither traced nor checked.
				await RealtimeApi.UpdateFeedV5Async(clientID, clientType, feedState.Input, solrarel.SolrarelUser.AccessToken, solrarel.SolrarelUser.Credential);
			}
		}

		/// <summary>
		/// Stops any running heartbeat first so at most one thread runs; the thread is a background
		/// thread, so it does not keep the process alive.
		/// </summary>
		void StartHeartbeat()
		{
			StopHeartbeat();
			heartbeatQuitRE = new(false);
			heartbeatThread = new(HeartbeatProc);
			heartbeatThread.IsBackground = true;
			heartbeatThread.Start();
		}

		void StopHeartbeat()
		{
			heartbeatQuitRE?.Set();
			// A null thread makes the expression false and skips the interrupt; a thread still
			// running after five seconds is interrupted, which HeartbeatProc catches to exit.
			if (!heartbeatThread?.Join(5000) ?? false)
			{
				heartbeatThread.Interrupt();
			}
			heartbeatThread = null;
			heartbeatQuitRE?.Dispose();
			heartbeatQuitRE = null;
		}

		/// <summary>
		/// Called without await from the heartbeat loop; on failure it sets titleChanged so the
		/// next one-second tick sends the title again.
		/// </summary>
		async Task UpdateTitleAsync()
		{
			// I don't think the server handles failures well.
			var failed = true;
			try
			{
				await RealtimeApi.ChangeStageTitleV5Async(clientID, clientType, broadcastTitle, solrarel.SolrarelUser.AccessToken, solrarel.SolrarelUser.Credential);
				failed = false;
			}
			catch (Exception e)
			{
				Log.Exception(e);
			}

			// In case it didn't work. Retry.
			if (failed)
			{
				titleChanged = true;
			}
		}

		void HeartbeatProc()
		{
			try
			{
				heartbeatFailures = 0;
				// The post-increment checks the old value, so from 0 the loop allows six
				// subscriptions before giving up.
				while (heartbeatFailures++ < MaxHeartbeatFailures)
				{
					// A fresh event per subscription; the using declarations dispose it and the
					// subscription at the end of each iteration.
					using var wsEndedRE = new AutoResetEvent(false);
					using var wss = RealtimeApi.GetWebSocketSubscriptionForStageV5(
						() => solrarel.SolrarelUser.Credential,
						() => new()
						{
							ClientID = clientID,
							ClientType = clientType,
							ClientTypeForMetrics = "LUCIO",
							Username = solrarel.SolrarelUser.User.Username,
							ConstrainedBaseline = false,
							ViewerStreams = null,
							SkipStreamAllocation = false
						},
						120000);
					EventHandler opened = (sender, e) => { };
					RealtimeV5WsStageSubscriptionEndedEventHandler ended = (sender, e) =>
					{
						// Signals wsEndedRE so the wait below returns index 1 and the outer loop
						// opens a new subscription.
						wsEndedRE.Set();
					};
					RealtimeV5WsStageSubscriptionMessageEventHandler message = (sender, e) =>
					{
						apiTrace?.WriteJson("Heartbeat WSS Message", e.Message);

						// Error
						if (e.Message.Error != null)
						{
							Log.Error($"Stage heartbeat error: {e.Message.Error}");
						}

						// Actual message
						if (e.Message.Stage != null)
						{
							// Any message carrying a stage counts as a live heartbeat and resets
							// the failure count.
							heartbeatFailures = 0;
							var s = e.Message.Stage;
							// The server reporting not live while this stage believes it is live
							// is treated as a takeover.
							if (isLive && !s.Live)
							{
								NotifyTakeover();
							}
						}
					};
					wss.Opened += opened;
					wss.Ended += ended;
					wss.Message += message;
					try
					{
						wss.Start();
						var waitResult = WaitHandle.WaitTimeout;
						// Wakes every second to sync the title from solrarel.Broadcast.Name until
						// quit or the socket ends.
						while (waitResult == WaitHandle.WaitTimeout)
						{
							// The title is polled from solrarel.Broadcast.Name on each tick; a
							// difference marks it for sending.
							if (broadcastTitle != solrarel.Broadcast.Name)
							{
								broadcastTitle = solrarel.Broadcast.Name;
								titleChanged = true;
							}
							if (titleChanged)
							{
								titleChanged = false;
								// Not awaited, so the loop keeps waiting while the request runs.
								UpdateTitleAsync();
							}
							waitResult = WaitHandle.WaitAny(new WaitHandle[] { heartbeatQuitRE, wsEndedRE },
								TimeSpan.FromSeconds(1));
						}
						// Index 0 is heartbeatQuitRE, our own stop, which ends the loop without
						// Takeover. Index 1, the socket ending, starts a new subscription.
						if (waitResult == 0)
						{
							return;
						}
					}
					finally
					{
						// Handlers are detached before the using declaration disposes the
						// subscription.
						wss.Message -= message;
						wss.Ended -= ended;
						wss.Opened -= opened;
					}
				}
				// Reached only after the failure limit.
				NotifyTakeover();
			}
			catch (ThreadInterruptedException)
			{
			}
		}

		/// <summary>
		/// Finds the feed whose broadcaster stream has this ID, parses the quality
		/// case-insensitively and sends it only when it differs from the cached value; unknown
		/// strings are ignored and send failures are logged.
		/// </summary>
		public void UpdateStreamConnectionQuality(string streamID, string connectionQuality)
		{
			// No match yields a default pair whose Value is null, which the check below handles.
			var feedState = feedDict.Where(x => x.Value.BroadcasterStream.ID == streamID).FirstOrDefault().Value;
			if (feedState != null && Enum.TryParse(connectionQuality, true, out RealtimeV5SourceConnectionQuality conQuality))
			{
				if (feedState.Input.SourceConnectionQuality != conQuality)
				{
					feedState.Input.SourceConnectionQuality = conQuality;
					try
					{
						MutateFeedIfLive(feedState);
					}
					catch(Exception e)
					{
						Log.Exception(e);
					}
				}
			}
		}

		private void NotifyTakeover()
		{
			// Invoked only from HeartbeatProc and its message handler, not on the thread that
			// began the broadcast.
			Takeover?.Invoke(this, new EventArgs());
		}
		#region Support Classes

		/// <summary>
		/// Input is the mutable object resent on every update; BroadcasterStream stays null until
		/// CreateStreamsAsync fills it.
		/// </summary>
		class FeedState
		{
			public string ID;
			public RealtimeV5FeedInput Input;
			public RealtimeV5BroadcasterStream BroadcasterStream;
		}

		#endregion
	}

	/// <summary>
	/// Holds only its stage and feed ID; every member forwards to the stage, and the audio and
	/// video properties are write-only.
	/// </summary>
	public class StageV5Feed : IStageFeed
	{
		StageV5 stage;

		public string ID { get; private set; }

		public bool AudioEnabled
		{
			set
			{
				// Blocks until the server update completes when the stage is live.
				stage.SetAudioEnabledOnFeed(ID, value);
			}
		}

		public bool VideoEnabled
		{
			set
			{
				stage.SetVideoEnabledOnFeed(ID, value);
			}
		}

		public StageV5Feed(StageV5 stage, string feedID)
		{
			this.stage = stage;
			ID = feedID;
		}

		public void AddGame(string gameID)
		{
			stage.AddGame(ID, gameID);
		}

		public void SetGame(string gameID)
		{
			stage.SetGame(ID, gameID);
		}

		public void UpdateGame(string gameID)
		{
			stage.UpdateGame(ID, gameID);
		}

		public void QuitGame(IStageFeed cameraFeed)
		{
			// A null camera feed passes a null camera ID to the stage.
			stage.QuitGame(ID, cameraFeed?.ID);
		}

		public IStageFeedStreamDetails GetStreamDetails()
		{
			return stage.GetStreamDetailsForFeed(ID);
		}
	}
}
