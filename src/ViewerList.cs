using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Solrarel.Configuration;
using Solrarel.UIDependencies;

namespace solrarel
{
    /// <summary>
    /// Who is watching the current broadcast. While live it listens to the stage's realtime
    /// viewers socket; each message there is the whole audience, and the list raises one event per
    /// viewer who came or went.
    /// </summary>
    public class ViewerList
    {
        public delegate void ViewerCountUpdatedHandler();

        public delegate void ViewerAddedHandler(string caid, Task<User> userTask);

        public delegate void ViewerRemovedHandler(string caid);

        public event ViewerCountUpdatedHandler ViewerCountUpdated;

        public event ViewerAddedHandler ViewerAdded;

        public event ViewerRemovedHandler ViewerRemoved;

        private RealtimeClient<ViewersMessage> _client;

        private readonly Dictionary<string, Task<User>> _viewers = new Dictionary<string, Task<User>>();

        /// <summary>
        /// Signed-in viewers by CAID, each with the task that loads their profile.
        /// </summary>
        public IDictionary<string, Task<User>> Viewers => _viewers;

        /// <summary>
        /// Every viewer, signed in or anonymous.
        /// </summary>
        public int TotalViewerCount { get; private set; }

        public int AnonymousViewerCount { get; private set; }

        public void Connect()
        {
            Disconnect();
            _client = new RealtimeClient<ViewersMessage>("viewers", LucioConfig.Profiles.Active.Net.Urls.RealtimeViewers, LucioConfig.Profiles.Active.Net.Environment);
            _client.MessageReceived += ViewersReceived;
            _client.Start();
        }

        /// <summary>
        /// Stops listening and empties the list, so the next broadcast starts with no viewers. The
        /// list is emptied on the UI dispatcher, where its messages arrive and its readers run.
        /// </summary>
        public void Disconnect()
        {
            if (_client != null)
            {
                _client.MessageReceived -= ViewersReceived;
                _client.Stop();
                _client = null;
            }
            UIApp.Current.Dispatcher.BeginInvoke(new Action(() => ViewersReceived(new ViewersMessage())));
        }

        /// <summary>
        /// Runs on the UI dispatcher (RealtimeClient raises its messages there), so the list is
        /// never changed from two threads.
        /// </summary>
        internal void ViewersReceived(ViewersMessage message)
        {
            HashSet<string> present = new HashSet<string>(message.Viewers ?? new string[0]);
            foreach (string caid in _viewers.Keys.Where(caid => !present.Contains(caid)).ToList())
            {
                _viewers.Remove(caid);
                ViewerRemoved?.Invoke(caid);
            }
            foreach (string caid in present.Where(caid => !_viewers.ContainsKey(caid)))
            {
                Task<User> userTask = SolrarelUser.GetUser(caid);
                _viewers[caid] = userTask;
                ViewerAdded?.Invoke(caid, userTask);
            }
            TotalViewerCount = message.TotalViewerCount;
            AnonymousViewerCount = message.AnonymousViewerCount;
            ViewerCountUpdated?.Invoke();
        }

        /// <summary>
        /// One message of the viewers socket: the audience as it stands.
        /// </summary>
        [DataContract]
        public class ViewersMessage
        {
            [DataMember(Name = "total_viewer_count")]
            public int TotalViewerCount { get; set; }

            [DataMember(Name = "anonymous_viewer_count")]
            public int AnonymousViewerCount { get; set; }

            /// <summary>
            /// CAIDs of the signed-in viewers.
            /// </summary>
            [DataMember(Name = "viewers")]
            public string[] Viewers { get; set; }
        }
    }
}
