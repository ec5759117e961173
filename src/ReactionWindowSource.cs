using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Solrarel.Configuration;
using Solrarel.Diagnostics;
using Solrarel.UIDependencies;

namespace solrarel
{
    /// <summary>
    /// The reaction feed and the in-game overlay drawn from it. While live it listens to the stage's
    /// realtime messages socket: every reaction goes to the main window (UIReactionWindowSource
    /// MessageReceived) and, while auto-reactions are on, to the overlay, together with the notices
    /// posted here. The overlay (viewer count, then the newest messages) is rendered into the shared
    /// map the game hook reads, as InstructionOverlayWindow does for its notices, whenever the game
    /// asks for it or its content changes.
    /// </summary>
    public static class ReactionWindowSource
    {
        private const int kOverlayWidth = 400;
        private const int kOverlayHeight = 600;
        private const int kMaxOverlayMessages = 5;
        private static readonly TimeSpan kOverlayPollInterval = TimeSpan.FromMilliseconds(500);

        private static RealtimeClient<Reaction> _client;
        private static SolrarelTimer _overlayTimer;
        private static MemoryMappedFile _memmap;
        private static readonly List<OverlayMessageContainer> _overlayMessages = new List<OverlayMessageContainer>();
        private static DateTime _deferredUntil = DateTime.MinValue;
        private static bool _dirty;

        /// <summary>
        /// Whether viewers' reactions appear in the game; the in-game hotkeys turn it on and off.
        /// </summary>
        public static bool AutoReactionsEnabled { get; set; } = true;

        public static void StartProcessingReactions()
        {
            StopProcessingReactions();
            _client = new RealtimeClient<Reaction>("messages", LucioConfig.Profiles.Active.Net.Urls.RealtimeMessages, LucioConfig.Profiles.Active.Net.Environment);
            _client.MessageReceived += ReactionReceived;
            _client.Start();
            _overlayTimer = SolrarelTimer.RegisterTimer(kOverlayPollInterval, (object o, EventArgs e) => _PollOverlay(), DispatcherPriority.Normal, true);
        }

        public static void StopProcessingReactions()
        {
            if (_client != null)
            {
                _client.MessageReceived -= ReactionReceived;
                _client.Stop();
                _client = null;
            }
            _overlayTimer?.Invalidate();
            _overlayTimer = null;
            _memmap?.Dispose();
            _memmap = null;
            lock (_overlayMessages)
            {
                _overlayMessages.Clear();
            }
        }

        /// <summary>
        /// Reactions of ignored users are dropped.
        /// </summary>
        internal static void ReactionReceived(Reaction reaction)
        {
            string caid = reaction.Publisher?.CAID;
            if (caid != null && SolrarelUser.User?.IgnoredUsers?.Contains(caid) == true)
            {
                return;
            }
            _Deliver(new ReactionMessage(reaction));
        }

        private static void _Deliver(ReactionMessage message)
        {
            if (AutoReactionsEnabled)
            {
                _Post(message);
            }
            UIReactionWindowSource.InvokeMessageReceived(message);
        }

        public static void PostSimpleMessage(string text)
        {
            _Post(new Notice(text, false));
        }

        public static void PostErrorMessage(string text)
        {
            _Post(new Notice(text, true));
        }

        /// <summary>
        /// Holds the overlay back for the delay, so a notice drawn into the game stays in view.
        /// </summary>
        public static void Defer(TimeSpan delay)
        {
            _deferredUntil = DateTime.Now + delay;
            _dirty = true;
        }

        private static void _Post(IUIOverlayMessage message)
        {
            lock (_overlayMessages)
            {
                _overlayMessages.Add(new OverlayMessageContainer { MessageDate = DateTime.Now, Message = message });
                _dirty = true;
            }
        }

        /// <summary>
        /// Newest first, after dropping what is older than Persistent.PurgeMessagesAfter seconds.
        /// </summary>
        internal static List<OverlayMessageContainer> CurrentMessages()
        {
            lock (_overlayMessages)
            {
                DateTime oldest = DateTime.Now - TimeSpan.FromSeconds(LucioConfig.Persistent.PurgeMessagesAfter);
                if (_overlayMessages.RemoveAll(m => m.MessageDate < oldest) > 0)
                {
                    _dirty = true;
                }
                _overlayMessages.Sort(OverlayMessageContainer.CompareMessagesByUpdatedDateDescending);
                return _overlayMessages.Take(kMaxOverlayMessages).ToList();
            }
        }

        private static void _PollOverlay()
        {
            InjectedGame game = BroadcastManager.Broadcast.CapturedGame;
            CurrentMessages();
            if (game != null && (_dirty || game.ShouldUpdateOverlay()))
            {
                DrawOverlay();
            }
        }

        public static void DrawOverlay()
        {
            UIApp.Current.Dispatcher.Invoke(_DrawOverlay);
        }

        private static void _DrawOverlay()
        {
            InjectedGame game = BroadcastManager.Broadcast.CapturedGame;
            if (game == null || DateTime.Now < _deferredUntil)
            {
                return;
            }
            _dirty = false;

            StackPanel overlay = new StackPanel();
            ViewerCountPanel viewerCount = new ViewerCountPanel();
            viewerCount.SetViewerCount(BroadcastManager.Broadcast.ViewerList.TotalViewerCount);
            viewerCount.CreditsEarned = BroadcastManager.Broadcast.EarnedCredits;
            overlay.Children.Add(viewerCount);
            // With HideMessages set, viewers' reactions are only counted; notices still show.
            int hidden = 0;
            foreach (OverlayMessageContainer container in CurrentMessages())
            {
                if (LucioConfig.Persistent.HideMessages && container.Message is ReactionMessage)
                {
                    hidden++;
                }
                else
                {
                    overlay.Children.Add(container.Message.BuildOverlayControl());
                }
            }
            if (hidden > 0)
            {
                overlay.Children.Add(new HiddenMessagesPanel(hidden));
            }

            overlay.Measure(new Size(kOverlayWidth, kOverlayHeight));
            overlay.Arrange(new Rect(0, 0, kOverlayWidth, kOverlayHeight));
            RenderTargetBitmap rtb = new RenderTargetBitmap(kOverlayWidth, kOverlayHeight, 96.0, 96.0, PixelFormats.Pbgra32);
            rtb.Render(overlay);
            byte[] pixels = new byte[kOverlayWidth * kOverlayHeight * 4];
            rtb.CopyPixels(pixels, kOverlayWidth * 4, 0);

            try
            {
                // Like the instructions map, the game hook creates this map; the client only opens
                // it, and tries again on the next draw while it is missing.
                if (_memmap == null)
                {
                    _memmap = MemoryMappedFile.OpenExisting("solrarel_reactions_memory", MemoryMappedFileRights.Write);
                }
                using (MemoryMappedViewAccessor accessor = _memmap.CreateViewAccessor())
                {
                    accessor.WriteArray(0, pixels, 0, pixels.Length);
                }
            }
            catch (Exception err)
            {
                Log.Error("Unable to write the reaction overlay [" + err.Message + "].");
                return;
            }
            game.OverlayReady();
        }

        /// <summary>
        /// A viewer's reaction: a bubble (or a join, leave or follow line) in the game, a row in the
        /// main window.
        /// </summary>
        private class ReactionMessage : IUIOverlayMessage
        {
            private readonly Reaction _reaction;

            public ReactionMessage(Reaction reaction)
            {
                _reaction = reaction;
            }

            private bool FromFollowedUser => _reaction.Publisher?.CAID != null && SolrarelUser.User?.FollowedUsers?.Contains(_reaction.Publisher.CAID) == true;

            public UserControl BuildOverlayControl()
            {
                Publisher publisher = _reaction.Publisher;
                MessageBody body = _reaction.Body;
                if (_reaction.ReactionType == Reaction.ReactionTypeEnum.Message)
                {
                    return new TextReaction(body?.Text, publisher?.Username, FromFollowedUser, _reaction.EndorsementCount, publisher?.Badge, body?.DigitalItem);
                }
                return new JoinLeaveFollowerPanel(_reaction.ReactionType, publisher?.Username, FromFollowedUser, body?.Text);
            }

            public IUILucioReaction BuildLucioControl()
            {
                LucioReaction control = new LucioReaction
                {
                    ID = _reaction.ID,
                    Publisher = _reaction.Publisher,
                    EndorsementCount = _reaction.EndorsementCount,
                    DigitalItem = _reaction.Body?.DigitalItem,
                };
                Reaction.UpdateMessage(_reaction.Body?.Text, control.Message, _reaction.Publisher?.Username, control.Username, _reaction.Body?.DigitalItem != null);
                return control;
            }
        }

        /// <summary>
        /// A line the client itself posts to the overlay (tweet sent, failures).
        /// </summary>
        private class Notice : IUIOverlayMessage
        {
            private readonly string _text;
            private readonly bool _isError;

            public Notice(string text, bool isError)
            {
                _text = text;
                _isError = isError;
            }

            public UserControl BuildOverlayControl() => _isError ? new ErrorMessagePanel(_text) : new SimpleMessagePanel(_text);

            public IUILucioReaction BuildLucioControl() => null;
        }
    }
}
