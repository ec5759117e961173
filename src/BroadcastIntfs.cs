/*
 * Enums listing the states a broadcast can be in and the events that drive it, grouped by source:
 * camera, microphone, game, CDN and window.
 */
namespace solrarel
{
    /// <summary>
    /// Members take implicit values from 0 in written order, so an unassigned BroadcastState reads
    /// as Broadcasting, while Idle is 5.
    /// </summary>
    public enum BroadcastState
    {
        Broadcasting,
        BroadcastingWithGame,
        BroadcastFailed,
        ConnectingToCDN,
        EndingBroadcast,
        Idle,
        InitializingBroadcast,
        Resetting,
        UploadingImage,
        CheckingGameConfiguration,
        CheckingGameConfigurationWhileBroadcasting
    };

    public enum BroadcastEvent
    {
        CameraWillDeactivate,
        CameraDidActivate,

        GameQuit,

        MicrophoneWillDeactivate,
        MicrophoneDidActivate,

        BroadcastOnline,
        BroadcastOnlineFailed,

        ImageUploadSucceeded,
        ImageUploadFailed,

        Reset,

        StartBroadcast,
        StartGameBroadcast,
        StopBroadcast,
        StopGameBroadcast,

        CDNActive,
        CDNInactive,
        CDNEndpointDied,
        CDNOutOfCapacity,

        ResetComplete,

        GameHooked,
        GameCameForward,

        ConfigurationOK,
        AspectRatioUnsupported,

        JanusSlowLink,

        MainWindowClosing,

        StreamTakeover,

        CameraWasUnavailable
    }
}
