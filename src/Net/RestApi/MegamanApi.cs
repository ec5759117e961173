/*
 * Exposes a process-wide static facade that forwards each telemetry report to one shared
 * IMegamanApiClient. Callers must call Init with a client before any Send method, because each
 * Send wraps its call in CheckInstAsync, which throws InvalidOperationException while no client is
 * set. Close clears the shared field, and sends then fail again until Init is called once more.
 * Every Send passes its arguments through unchanged and awaits the client, so exceptions from the
 * client reach the caller.
 */
namespace Solrarel.Net.RestApi
{
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;

/// <summary>
/// A minimal API wrapper around the Megaman telemetry sink service.
/// </summary>
public static class MegamanApi
{
    /// <summary>
    /// Shared by every caller in the process; each Init replaces it and Close sets it to null, with
    /// no locking around either.
    /// </summary>
    private static IMegamanApiClient client;

    /// <summary>
    /// Returns the same client it stores so setup code can keep using it; passing null is accepted
    /// and leaves the facade in the same state as after Close.
    /// </summary>
    public static IMegamanApiClient Init(IMegamanApiClient client)
    {
        MegamanApi.client = client;
        return client;
    }

    public static void Close()
    {
        MegamanApi.client = null;
    }

    private static void CheckInst(Action toExecute)
    {
        if (null == MegamanApi.client)
        {
            throw new System.InvalidOperationException("Api has not been initialized");
        }
        toExecute();
    }

    /// <summary>
    /// Because this method is async, the InvalidOperationException is stored in the returned task
    /// and surfaces when the caller awaits it, not at the moment of the call.
    /// </summary>
    private async static Task CheckInstAsync(Func<Task> toExecute)
    {
        if (null == MegamanApi.client)
        {
            throw new System.InvalidOperationException("Api has not been initialized");
        }
        await toExecute();
    }

    /// <summary>
    /// Same guard for operations that produce a value, which it returns after awaiting the
    /// delegate.
    /// </summary>
    private async static Task<T> CheckInstAsync<T>(Func<Task<T>> toExecute)
    {
        if (null == MegamanApi.client)
        {
            throw new System.InvalidOperationException("Api has not been initialized");
        }
        return await toExecute();
    }

    public static async Task SendRealtimeConnectionLostAsync(string serviceName, string accessToken, string credential)
    {
        // The lambda reads the static client only when CheckInstAsync invokes it, which happens
        // after the null check has passed.
        await CheckInstAsync(async () => await client.SendRealtimeConnectionLostAsync(serviceName, accessToken, credential));
    }

    public static async Task SendRealtimeConnectionFailedAsync(string serviceName, string accessToken, string credential)
    {
        await CheckInstAsync(async () => await client.SendRealtimeConnectionFailedAsync(serviceName, accessToken, credential));
    }

    public static async Task SendRealtimeAuthFailedAsync(string serviceName, string accessToken, string credential)
    {
        await CheckInstAsync(async () => await client.SendRealtimeAuthFailedAsync(serviceName, accessToken, credential));
    }

    public static async Task SendTakeOfflineFailedAsync(string accessToken, string credential)
    {
        await CheckInstAsync(async () => await client.SendTakeOfflineFailedAsync(accessToken, credential));
    }

    public static async Task SendJanusSlowLinkAsync(string accessToken, string credential)
    {
        await CheckInstAsync(async () => await client.SendJanusSlowLinkAsync(accessToken, credential));
    }

    public static async Task SendCdnConnectionLostAsync(string accessToken, string credential)
    {
        await CheckInstAsync(async () => await client.SendCdnConnectionLostAsync(accessToken, credential));
    }

    public static async Task SendCdnConnectionFailedAsync(string accessToken, string credential)
    {
        await CheckInstAsync(async () => await client.SendCdnConnectionFailedAsync(accessToken, credential));
    }

    public static async Task SendCdnOutOfCapacityAsync(string accessToken, string credential)
    {
        await CheckInstAsync(async () => await client.SendCdnOutOfCapacityAsync(accessToken, credential));
    }

    public static async Task SendUnsupportedAspectRatioAsync(string gameName, string accessToken, string credential)
    {
        await CheckInstAsync(async () => await client.SendUnsupportedAspectRatioAsync(gameName, accessToken, credential));
    }

    public static async Task SendCameraImagePreviewFailedAsync(string cameraName, string exception, string accessToken, string credential)
    {
        await CheckInstAsync(async () => await client.SendCameraImagePreviewFailedAsync(cameraName, exception, accessToken, credential));
    }

    public static async Task SendWebRtcStatsAsync(WebRtcStatsDetails primary, WebRtcStatsDetails secondary, string accessToken, string credential)
    {
        await CheckInstAsync(async () => await client.SendWebRtcStatsAsync(primary, secondary, accessToken, credential));
    }
}
}
