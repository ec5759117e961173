namespace Solrarel.Broadcasting
{
    /// <summary>
    /// A stage feed and its Session Description Protocol offer
    /// </summary>
    public class StageFeedStreamSessionDescription
    {
        #region Properties

        /// <summary>
        /// The stage feed
        /// </summary>
        public IStageFeed Feed { get; private set; }

        /// <summary>
        /// The Session Description Protocol offer for this feed
        /// </summary>
        public string SdpOffer { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializing the stage feed and SDP offer
        /// </summary>
        /// <param name="feed">The stage feed</param>
        /// <param name="sdpOffer">The SDP offer</param>
        public StageFeedStreamSessionDescription(IStageFeed feed, string sdpOffer)
        {
            // Both values are set only here, so the pairing never changes after construction; null
            // is not rejected for either.
            Feed = feed;
            SdpOffer = sdpOffer;
        }

        #endregion
    }
}
