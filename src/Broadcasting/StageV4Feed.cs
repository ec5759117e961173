/*
 * Gives one feed a handle that passes each call to a shared StageV4, adding this feed's ID so the
 * stage knows which feed to act on. The feed keeps no audio, video or game state of its own, so
 * every change and query is handled by the stage.
 */
namespace Solrarel.Broadcasting
{
    public class StageV4Feed : IStageFeed
    {
        private StageV4 stage;

        public string ID { get; private set; }

        /// <summary>
        /// This property can only be set, because the current value is held by the stage and not by
        /// this object.
        /// </summary>
        public bool AudioEnabled
        {
            set { stage.SetAudioEnabledOnFeed(ID, value); }
        }

        public bool VideoEnabled
        {
            set { stage.SetVideoEnabledOnFeed(ID, value); }
        }

        public StageV4Feed(StageV4 stage, string feedID)
        {
            this.stage = stage;
            this.ID = feedID;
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
            // A null camera feed is passed on as a null ID, and the stage decides what that means.
            stage.QuitGame(ID, cameraFeed != null ? cameraFeed.ID : null);
        }

        public IStageFeedStreamDetails GetStreamDetails()
        {
            return stage.GetStreamDetailsForFeed(ID);
        }
    }
}
