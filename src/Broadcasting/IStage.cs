using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Solrarel.Broadcasting
{
    /// <summary>
    /// Broadcaster interface used for mocking and adding features.
    /// </summary>
    public interface IStage : IDisposable
    {
        /// <summary>
        /// Raised when this broadcast is taken over; subscribers should treat the stage as no
        /// longer theirs.
        /// </summary>
        event EventHandler Takeover;

        string BroadcastID { get; }
        void BeginBroadcast();
        void EndBroadcast();
        Task SetupAsync(string broadcastTitle);
        /// <summary>
        /// Expects one description per feed stream; call after SetupAsync.
        /// </summary>
        Task CreateStreamsAsync(IEnumerable<StageFeedStreamSessionDescription> streamSessionDescriptions);
        /// <summary>
        /// Only one feed per stage should pass true for isPrimary.
        /// </summary>
        IStageFeed AddFeed(bool isPrimary);
        void UpdateStreamConnectionQuality(string streamID, string connectionQuality);
    }

    public interface IStageFeed
    {
        string ID { get; }
        bool AudioEnabled { set; }
        bool VideoEnabled { set; }

        void AddGame(string gameID);
        void SetGame(string gameID);
        void UpdateGame(string gameID);
        /// <summary>
        /// Takes the camera feed so the stage can fall back to it once the game is gone.
        /// </summary>
        void QuitGame(IStageFeed cameraFeed);
        /// <summary>
        /// The stream's ID, URL and SDP answer; the answer completes its session negotiation.
        /// </summary>
        IStageFeedStreamDetails GetStreamDetails();
    }

    public interface IStageFeedStreamDetails
    {
        string ID { get; }
        string Url { get; }
        string SdpAnswer { get; }
    }
}
