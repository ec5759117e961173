/*
 * Edits the feed dictionary inside a RealtimeV4StageDetails payload in place, with feeds keyed by
 * their ID string. The per-feed helpers look the feed up through TryGetFeed and do nothing, or
 * return null, when it is absent. The stream ID and SDP setters also skip null or empty values,
 * and only SetFeedSdpOffer and SetFeedSdpAnswer report a skip by returning false. Roles are plain
 * strings: the MarkFeedAsPrimary methods promote one feed and set every other feed to secondary,
 * and AddFeed with isPrimary demotes an existing primary before inserting. Nothing here sends the
 * stage; the edited object is what RealtimeApi.UpdateStageV4Async accepts as its details argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solrarel.Net.RestApi
{
    public static class RealtimeV4StageDetailsExtensions
    {
        /// <summary>
        /// The only helper here that tolerates a null Payload; in that case it silently skips the
        /// write.
        /// </summary>
        public static void SetUpsertBroadcast(this RealtimeV4StageDetails stage, bool value)
        {
            if (stage.Payload != null)
            {
                stage.Payload.UpsertBroadcast = value;
            }
        }

        /// <summary>
        /// Replaces the dictionary rather than clearing it, so a reference to the old dictionary
        /// held elsewhere keeps its feeds. Payload must be non-null.
        /// </summary>
        public static void ClearFeeds(this RealtimeV4StageDetails stage)
        {
            stage.Payload.Feeds = new Dictionary<string, RealtimeV4StagePayloadFeedDetails>();
        }

        /// <summary>
        /// Used by the per-feed helpers below. It requires a non-null Payload and Feeds, and a null
        /// feedID makes the dictionary lookup throw ArgumentNullException.
        /// </summary>
        public static bool TryGetFeed(
            this RealtimeV4StageDetails stage,
            string feedID,
            out RealtimeV4StagePayloadFeedDetails feed)
        {
            return stage.Payload.Feeds.TryGetValue(feedID, out feed);
        }

        /// <summary>
        /// Writes the same value to both Stream.ID and Stream.SourceID. A null or empty ID is
        /// ignored, so these fields cannot be cleared through this method. The feed's Stream must
        /// be non-null.
        /// </summary>
        public static void SetFeedShepardStreamID(
            this RealtimeV4StageDetails stage,
            string feedID,
            string shepardID)
        {
            if (!String.IsNullOrEmpty(shepardID) && stage.TryGetFeed(feedID, out RealtimeV4StagePayloadFeedDetails feed))
            {
                feed.Stream.ID = shepardID;
                feed.Stream.SourceID = shepardID;
            }
        }

        /// <summary>
        /// Returns false both for an empty offer and for an unknown feed, so a false result does
        /// not say which; SetFeedSdpAnswer below follows the same rule.
        /// </summary>
        public static bool SetFeedSdpOffer(
            this RealtimeV4StageDetails stage,
            string feedID,
            string sdpOffer)
        {
            if (!string.IsNullOrEmpty(sdpOffer) && stage.TryGetFeed(feedID, out RealtimeV4StagePayloadFeedDetails feed))
            {
                feed.Stream.SdpOffer = sdpOffer;

                return true;
            }

            return false;
        }

        public static bool SetFeedSdpAnswer(
            this RealtimeV4StageDetails stage,
            string feedID,
            string sdpAnswer)
        {
            if (!string.IsNullOrEmpty(sdpAnswer) && stage.TryGetFeed(feedID, out RealtimeV4StagePayloadFeedDetails feed))
            {
                feed.Stream.SdpAnswer = sdpAnswer;

                return true;
            }

            return false;
        }

        public static RealtimeV4StagePayloadFeedStreamDetails GetStreamDetailsForFeed(
            this RealtimeV4StageDetails stage, 
            string feedID)
        {
            // The bool result is ignored. On a miss the out parameter is null, so the method
            // returns null.
            stage.TryGetFeed(feedID, out RealtimeV4StagePayloadFeedDetails feed);

            return feed?.Stream;
        }

        public static string GetFeedShepardUrl(
            this RealtimeV4StageDetails stage, 
            string feedID)
        {
            stage.TryGetFeed(feedID, out RealtimeV4StagePayloadFeedDetails feed);

            // The null check covers only the feed, so a found feed whose Stream is null throws
            // NullReferenceException.
            return feed?.Stream.Url;
        }

        /// <summary>
        /// An unknown feedID changes nothing, so the current primary keeps its role. ToList copies
        /// the other feeds before List.ForEach sets each one.
        /// </summary>
        public static void MarkFeedAsPrimaryV4(
            this RealtimeV4StageDetails stage,
            string feedID)
        {
            if (stage.TryGetFeed(feedID, out RealtimeV4StagePayloadFeedDetails feed))
            {
                feed.Role = "primary";

                // Set the other feeds to secondary
                stage.Payload.Feeds.Select(x => x.Value).Where(x => feed != x).ToList().ForEach(x =>
                {
                    x.Role = "secondary";
                });
            }
        }

        public static void MarkFeedAsPrimaryV5(
            this RealtimeV4StageDetails stage,
            string feedID)
        {
            if (stage.TryGetFeed(feedID, out RealtimeV4StagePayloadFeedDetails feed))
            {
                // Uses uppercase "PRIMARY" while the other feeds still get lowercase "secondary".
                feed.Role = "PRIMARY";

                // Set the other feeds to secondary
                stage.Payload.Feeds.Select(x => x.Value).Where(x => feed != x).ToList().ForEach(x =>
                {
                    x.Role = "secondary";
                });
            }
        }

        /// <summary>
        /// Private and reached through SetAudioEnabledOnFeed. The found feed's Capabilities must be
        /// non-null.
        /// </summary>
        private static void SetAudioOnFeed(
                this RealtimeV4StageDetails stage,
                string feedID,
                bool enabled)
        {
            if (stage.TryGetFeed(feedID, out RealtimeV4StagePayloadFeedDetails feed ))
            {
                feed.Capabilities.Audio = enabled;
            }
        }

        private static void SetVideoOnFeed(
                this RealtimeV4StageDetails stage,
                string feedID,
                bool enabled)
        {
            if (stage.TryGetFeed(feedID, out RealtimeV4StagePayloadFeedDetails feed))
            {
                feed.Capabilities.Video = enabled;
            }
        }

        public static void SetAudioEnabledOnFeed(
                this RealtimeV4StageDetails stage,
                string feedID,
                bool value)
        {
            stage.SetAudioOnFeed(feedID, value);
        }

        public static void SetVideoEnabledOnFeed(
                this RealtimeV4StageDetails stage,
                string feedID,
                bool value)
        {
            stage.SetVideoOnFeed(feedID, value);
        }

        public static string AddFeed(
            this RealtimeV4StageDetails stage,
            string clientID,
            string type,
            bool isPrimary)
        {
            if (isPrimary)
            {
                // Demotes only the first feed whose role is "primary" in any case, as the V4 and
                // V5 helpers write it. If more than one exists, the rest are left as they are.
                var primaryFeed = stage.Payload.Feeds.Where(x => string.Equals(x.Value.Role, "primary", StringComparison.OrdinalIgnoreCase))
                                                     .Select(x => x.Value).FirstOrDefault();
                if (primaryFeed != null)
                {
                    primaryFeed.Role = "secondary";
                }
            }

            var feed = new RealtimeV4StagePayloadFeedDetails()
            {
                ClientID = clientID,
                ClientType = type,
                Role = isPrimary ? "primary" : "secondary"
            };

            // No ID is assigned in this method, so the key is whatever ID the new object carries
            // once constructed. The indexer replaces any entry with that key instead of throwing.
            stage.Payload.Feeds[feed.ID] = feed;

            // The returned ID is what the per-feed helpers above expect as feedID.
            return feed.ID;
        }

        /// <summary>
        /// STAGE 2.0/API v4 specific.
        /// Assigns a Game ID (may be null) to a specific feed.
        /// </summary>
        public static void SetFeedContentToGame(
                this RealtimeV4StageDetails stage,
                string feedID,
                string gameID)
        {
            if (stage.TryGetFeed(
                        feedID,
                        out RealtimeV4StagePayloadFeedDetails feed))
            {
                // Null or empty removes the whole Content object rather than keeping an empty one.
                if (string.IsNullOrEmpty(gameID))
                {
                    feed.Content = null;
                }
                else
                {
                    if (feed.Content == null)
                    {
                        feed.Content = new RealtimeV4StagePayloadFeedContentDetails()
                        {
                            ID = gameID,
                            Type = "game"
                        };
                    }
                    else
                    {
                        // Only the ID changes here. An existing Type is kept, so content of
                        // another type keeps that type and gets the game ID.
                        feed.Content.ID = gameID;
                    }
                }
            }
        }

        /// <summary>
        /// STAGE 2.0/API v4 specific.
        /// Assigns an anonymous Content ID (null) to a specific feed.
        /// </summary>
        public static void SetFeedContentToNull(
                this RealtimeV4StageDetails stage,
                string feedID)
        {
            stage.SetFeedContentToGame(feedID, null);
        }
    }
}
