namespace Solrarel.Configuration
{
    /// <summary>
    /// Data persisted between runs, saved as the Persistent part of config.json.
    /// </summary>
    public class PersistentState
    {
        public string RefreshToken { get; set; }
        public string Username { get; set; }
        public string BroadcastName { get; set; }
        public int BroadcastRating { get; set; }
        public string TweetNowText { get; set; }
        public string CameraName { get; set; }
        public string MicrophoneName { get; set; }
        public bool DisableVoiceProcessing { get; set; }
        public bool HideMessages { get; set; }
        public int PurgeMessagesAfter { get; set; }
        public int OverlayAlignment { get; set; }
        public bool ShouldRestoreDimensions { get; set; }
        public double WindowLeft { get; set; }
        public double WindowTop { get; set; }
        public double WindowWidth { get; set; }
        public double WindowHeight { get; set; }
    }
}
