namespace solrarel
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Threading.Tasks;
	using Solrarel.Configuration;
	using Solrarel.Diagnostics;
	using Solrarel.Net;
	using Solrarel.Net.RestApi;

	/// <summary>
	/// Browser launches, web addresses and request headers shared by the windows and the realtime
	/// sockets.
	/// </summary>
	public static class HttpUtilities
	{
		private const string kWebsiteUrl = "https://www.streaming-service.example/";
		private const int kOperationAttempts = 3;

		public static string BearerToken => "Bearer " + SolrarelUser.AccessToken;

		public static void LaunchBrowser(string url)
		{
			Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
		}

		public static void LaunchBrowser(Uri url)
		{
			LaunchBrowser(url.AbsoluteUri);
		}

		/// <summary>
		/// The address adjusted for the active profile's environment, as the API clients adjust
		/// theirs.
		/// </summary>
		public static string AdjustEndpoint(string url)
		{
			return UrlHelper.AdjustUrlForEnvironment(url, LucioConfig.Profiles.Active.Net.Environment);
		}

		/// <summary>
		/// The headers every API client sends, plus the user's credential when there is one.
		/// </summary>
		public static void SetStandardHeaders(Dictionary<string, string> headers)
		{
			headers["X-Client-Type"] = "LUCIO";
			headers["X-Client-Version"] = "v1.0";
			if (!string.IsNullOrEmpty(SolrarelUser.Credential))
			{
				headers["X-Credential"] = SolrarelUser.Credential;
			}
		}

		/// <summary>
		/// The page that connects a provider's account: the service hands out the Twitter one, and
		/// another provider's is the same page with that provider in its path.
		/// </summary>
		public static async Task<string> RedirectURL(string provider)
		{
			return (await Api.GetOAuthTwitterUrlAsync())?.AuthUrl?.Replace("/twitter/", "/" + provider.ToLowerInvariant() + "/");
		}

		/// <summary>
		/// Removes the signed-in user's identity with this provider, if one is connected.
		/// </summary>
		public static async Task DisconnectIdentity(string provider)
		{
			User user = SolrarelUser.User;
			IdentityDetails identity = string.Equals(provider, "twitter", StringComparison.OrdinalIgnoreCase) ? user?.ConnectedAccounts?.Twitter : user?.ConnectedAccounts?.Facebook;
			if (identity != null)
			{
				await Api.DeleteUserIdentityAsync(user.CAID, identity, SolrarelUser.AccessToken, SolrarelUser.Credential);
			}
		}

		public static string StageURL(string username)
		{
			return AdjustEndpoint(kWebsiteUrl + Uri.EscapeDataString(username));
		}

		/// <summary>
		/// Runs the operation in the background until it returns true, at most three times; a
		/// failure is logged and counts as false.
		/// </summary>
		public static void OperationWithRetry(Func<Task<bool>> operation)
		{
			Task.Run(async () =>
			{
				for (int attempt = 0; attempt < kOperationAttempts; attempt++)
				{
					try
					{
						if (await operation())
						{
							return;
						}
					}
					catch (Exception e)
					{
						Log.Exception(e);
					}
				}
			});
		}
	}
}
