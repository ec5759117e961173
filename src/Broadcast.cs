using System;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

using Solrarel.Configuration;
using Solrarel.Diagnostics;
using Solrarel.Media;
using Solrarel.Net.RestApi;

using solrarel.Properties;

namespace solrarel
{
    public class Broadcast
    {
        public delegate void BroadcastStateChangedHandler(object sender, string currentValue, string oldValue);

        public delegate void CreditsEarnedDelegate();

        public delegate void StartGameCaptureHandler(InjectedGame game);

        public delegate void StopGameCaptureHandler(InjectedGame game);

        public event StopGameCaptureHandler StopGameCapture;

        public event StartGameCaptureHandler StartGameCapture;

        private int _networkBadTickCount;

        public bool NetworkGood
        {
            // The network counts as bad for 2000 ms after the last report of failure;
            // Environment.TickCount goes negative after about 25 days, so the elapsed time is
            // taken as unsigned.
            get { return unchecked((uint)(Environment.TickCount - _networkBadTickCount)) > 2000; }
            set
            {
                // Setting true does nothing; good is only reached by time passing.
                if (value == false)
                {
                    _networkBadTickCount = Environment.TickCount;
                }
            }
        }

        private InjectedGame _capturedGame;

        public InjectedGame CapturedGame
        {
            get { return _capturedGame; }

            set
            {
                // The old game's StopGameCapture event fires before its capture stops, and the new
                // game's capture starts before its StartGameCapture event. Both events are invoked
                // without a null check, so they need subscribers.
                if (value != _capturedGame)
                {
                    if (_capturedGame != null)
                    {
                        StopGameCapture(_capturedGame);
                        _capturedGame.StopCapture();
                    }

                    _capturedGame = value;

                    if (_capturedGame != null)
                    {
                        _capturedGame.StartCapture();
                        StartGameCapture(_capturedGame);
                    }
                }
            }
        }

        private Solrarel.Net.RestApi.GameDetails _foregroundGame;

        public Solrarel.Net.RestApi.GameDetails ForegroundGame
        {
            get
            {
                Solrarel.Net.RestApi.GameDetails result = CapturedGame?.SupportedGame;
                // For capture software, the game shown in the foreground is reported in its place
                // when one is set.
                if (result != null && result.IsCaptureSoftware)
                {
                    if (_foregroundGame != null)
                    {
                        result = _foregroundGame;
                    }
                }

                return result;
            }

            set
            {
                _foregroundGame = value;
            }
        }

        public event BroadcastStateChangedHandler BroadcastStateChanged;

        public event CreditsEarnedDelegate CreditsEarned;

        public string Id { get; set; }

        public static string Name
        {
            get
            {
                string result = LucioConfig.Persistent.BroadcastName;
                Solrarel.Net.RestApi.GameDetails game = BroadcastManager.Broadcast.ForegroundGame;

                if (string.IsNullOrWhiteSpace(result))
                {
                    if (game == null || game.IsCaptureSoftware)
                    {
                        result = Resources.DefaultBroadcastName;
                    }
                    else
                    {
                        result = string.Format(Resources.DefaultBroadcastNamePlayingGame, game.Name);
                    }
                }

                // A BroadcastRating of 1 wraps the name in the 17+ tag format.
                if (LucioConfig.Persistent.BroadcastRating == 1)
                {
                    result = string.Format(Properties.Resources.Rating17PlusTag, result);
                }

                return result;
            }
        }

        public string Description { get; set; }

        public int CaffeinationLevel { get; set; }

        public const string kOnline = "ONLINE";
        public const string kOffline = "OFFLINE";

        public string State
        {
            get
            {
                return _state;
            }

            set
            {
                if (value != _state)
                {
                    string oldState = _state;
                    _state = value;
                    BroadcastStateChanged?.Invoke(this, _state, oldState);

                    // Going online takes a snapshot of the wallet and listens for changes. Any
                    // other state stops listening and resets the earned total. Both branches read
                    // SolrarelUser.User, so a user must be signed in.
                    if (_state == kOnline)
                    {
                        _startingCredits = SolrarelUser.User.WalletCredits;
                        SolrarelUser.User.WalletUpdated += User_WalletUpdated;

                        ViewerList.Connect();
                    }
                    else
                    {
                        SolrarelUser.User.WalletUpdated -= User_WalletUpdated;
                        EarnedCredits = 0;
                        _startingCredits = null;
                        ViewerList.Disconnect();
                    }
                }
            }
        }

        private string _state = kOffline;

        private void User_WalletUpdated()
        {
            long newCredits = SolrarelUser.User.WalletCredits.Value;

            if (_startingCredits != null)
            {
                // Only growth beyond the start plus what is already counted is added. For example,
                // start 100, earned 20, new wallet 150 gives 30 more. A drop in the wallet is
                // ignored.
                long earnedSinceTracking = newCredits - (_startingCredits.Value + EarnedCredits);

                if (earnedSinceTracking > 0)
                {
                    EarnedCredits += earnedSinceTracking;
                    CreditsEarned?.Invoke();
                }
            }
            else
            {
                // With no baseline, one is set back from the current value so the credits already
                // earned stay counted.
                _startingCredits = newCredits - EarnedCredits;
            }
        }

        public long EarnedCredits { get; private set; }

        public void AddCredits(long credits)
        {
            if (credits < 0)
            {
                throw new ArgumentException("Trying to add negative credits");
            }

            EarnedCredits += credits;
            CreditsEarned?.Invoke();
        }

        public string ContentRating { get; set; } = "PG";

        public string Platform { get; set; } = "PC";

        public ViewerList ViewerList { get; } = new ViewerList();

        /// <summary>
        /// Starts at 0 rather than null, so the first wallet update before going online compares
        /// against zero.
        /// </summary>
        private long? _startingCredits = 0;
        #region Broadcast Image code

        private BitmapFrame _cameraImage;

        public BitmapFrame CameraImage
        {
            get { return _cameraImage; }
            set
            {
                _cameraImage = value;
                if (_cameraImage != null)
                {
                    // The upload is not awaited; a successful upload clears both images, which
                    // re-enters these setters with null and so does not upload again.
                    UpdateBroadcastImagesAsync(GameImage, _cameraImage);
                }
            }
        }

        private BitmapFrame _gameImage;

        public BitmapFrame GameImage
        {
            get { return _gameImage; }
            set
            {
                _gameImage = value;
                if (_gameImage != null)
                {
                    UpdateBroadcastImagesAsync(_gameImage, CameraImage);
                }
            }
        }

        public async void UpdateAsync(InjectedGame g, Action successHandler, Action failureHandler)
        {
            if (GameImage == null && CameraImage == null)
            {
                // This is an acceptable state, but we don't need to do anything.
                successHandler?.Invoke();
                return;
            }

            // Images are only sent here before the broadcast is live; once online,
            // UpdateBroadcastImagesAsync sends them instead.
            if (State == kOnline)
            {
                return;
            }

            Id = BroadcastManager.Stage?.BroadcastID;
            if (string.IsNullOrEmpty(Id))
            {
                Log.Error("Failed to update broadcast image: ONLINE but BroadcastID was empty");
                failureHandler?.Invoke();
                return;
            }

            BitmapFrame image;

            image = GameImage;
            byte[] gameImageBytes = image == null ? null : Encode.JpegFromBitmapFrame(image, 80);
            // Clearing after encoding stops the setters from triggering a second upload; each
            // image is read before its field is cleared.
            GameImage = null;

            image = CameraImage;
            byte[] cameraImageBytes = image == null ? null : Encode.JpegFromBitmapFrame(image, 80);
            CameraImage = null;

            try
            {
                Log.Info("Putting Jpegs...");
                await Api.PutBroadcastJpegsAsync(Id, gameImageBytes, cameraImageBytes, SolrarelUser.AccessToken, SolrarelUser.Credential);
                successHandler?.Invoke();
            }
            catch (Exception e)
            {
                Log.Exception(e);
                failureHandler?.Invoke();
            }
        }

        public void UpdateAsync()
        {
            ThreadUtilities.Defer(async () => await _Update());
        }

        public async Task<bool> _Update()
        {
            // Only broadcasts in a state other than OFFLINE send metadata; the result is false on
            // both skip and failure.
            if (State == kOffline)
            {
                return false;
            }

            try
            {
                Id = BroadcastManager.Stage?.BroadcastID;
                BroadcastUpdateContainerDetails d = new BroadcastUpdateContainerDetails
                {
                    Broadcast = new BroadcastUpdateDetails
                    {
                        Name = Name,
                        Description = String.IsNullOrWhiteSpace(Description) ? String.Empty : Description,
                        ContentRating = ContentRating,
                        Platform = Platform,
                        State = State,
                        GameID = ForegroundGame?.Id
                    }
                };
                await Api.UpdateBroadcastDataAsync(Id, d, SolrarelUser.AccessToken, SolrarelUser.Credential);
                Log.Debug("Broadcast.Update succeeded");
                return true;
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }

            return false;
        }

        public async Task UpdateBroadcastImagesAsync(BitmapFrame gameImage, BitmapFrame cameraImage)
        {
            // Nothing to send while offline or with no images; the ID lookup covers a stage that
            // has not been assigned yet.
            if (State == kOffline || (gameImage == null && cameraImage == null))
            {
                return;
            }

            string broadcastID = BroadcastManager.Stage?.BroadcastID;

            if (string.IsNullOrEmpty(broadcastID))
            {
                Log.Error("Failed to update broadcast image: ONLINE but BroadcastID was empty");
                return;
            }

            byte[] gameImageBytes = gameImage == null ? null : Encode.JpegFromBitmapFrame(gameImage, 80);
            byte[] cameraImageBytes = cameraImage == null ? null : Encode.JpegFromBitmapFrame(cameraImage, 80);

            try
            {
                await Api.UpdateBroadcastJpegsAsync(broadcastID, gameImageBytes, cameraImageBytes, SolrarelUser.AccessToken, SolrarelUser.Credential);
                CameraImage = null;
                GameImage = null;
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }
        #endregion
    }
}
