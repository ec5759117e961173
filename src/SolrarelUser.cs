/*
 * Holds the signed-in session as static state: access token, refresh token, credential and the
 * current User. The refresh token is seeded from persisted config at type load. Sign-in and token
 * refresh both go through AuthOk. AuthOk persists the new refresh token, replaces the in-memory
 * tokens, and loads the user profile when the account changes. A successful refresh schedules
 * another attempt 10 minutes later, so refreshes continue until one fails or the app token is
 * cancelled. SignOut clears only the in-memory state.
 */
using System;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Solrarel.Configuration;
using Solrarel.Diagnostics;
using Solrarel.Net.RestApi;

namespace solrarel
{
    public class SolrarelUser
    {
        #region constants

        public const string kUsernameKey = "__username__";
        public const string kPasswordKey = "__password__";
        public const string kOtpKey = "__otp__";
        #endregion

        #region statics

        public delegate void IdentitiesRefreshedDelegate();
        /// <summary>
        /// This is raised only after the connected-account list of the current user has been
        /// replaced.
        /// </summary>
        public static event IdentitiesRefreshedDelegate IdentitiesRefreshed;

        private static string _permanentAccessToken;
        /// <summary>
        /// On static accessors, Synchronized locks on the type, so each read and write is
        /// serialized with the other synchronized accessors here.
        /// </summary>
        public static string AccessToken
        {
          [MethodImpl(MethodImplOptions.Synchronized)]
            get { return _permanentAccessToken; }
          [MethodImpl(MethodImplOptions.Synchronized)]
            private set { _permanentAccessToken = value; }
        }

        private static string _permanentRefreshToken;
        public static string RefreshToken
        {
          [MethodImpl(MethodImplOptions.Synchronized)]
            get { return _permanentRefreshToken; }
          [MethodImpl(MethodImplOptions.Synchronized)]
            private set { _permanentRefreshToken = value; }
        }

        private static User _theUser;
        public static User User
        {
          [MethodImpl(MethodImplOptions.Synchronized)]
            get { return _theUser; }
          [MethodImpl(MethodImplOptions.Synchronized)]
            set { _theUser = value; }
        }

        private static string _credential;
        public static string Credential
        {
          [MethodImpl(MethodImplOptions.Synchronized)]
            get { return _credential; }
          [MethodImpl(MethodImplOptions.Synchronized)]
            set { _credential = value; }
        }

        #endregion

        #region initializer

        /// <summary>
        /// Only the refresh token is restored, so RefreshTokens can run before any sign-in in this
        /// process. AccessToken and Credential start null.
        /// </summary>
        static SolrarelUser()
        {
            RefreshToken = LucioConfig.Persistent.RefreshToken;
        }

        #endregion

        #region public statics

        public static async Task RefreshIdentities()
        {
            // When there is no user or it has an empty CAID, this returns without any API call or
            // event.
            var user = User;
            if(user != null)
            {
                var caid = User?.CAID;
                if(!string.IsNullOrEmpty(caid))
                {
                    //	no client side caching for identities
                    var idents = await Api.GetUserIdentitiesAsync(caid,AccessToken,Credential);
                    // The list is assigned to the user captured at the start, even if User is
                    // replaced while the call is awaited.
                    user.ConnectedAccounts = UserIdentitiesDetail.FromIdentities(idents);
                    IdentitiesRefreshed?.Invoke();
                }
            }
        }

        public static async Task<bool> RefreshTokens()
        {
            return await _RefreshTokens();
        }

        private static async Task<bool> _RefreshTokens()
        {
            try
            {
                Log.Info("Calling RefreshTokenAsync...");
                var authResult = await Api.RefreshTokenAsync(RefreshToken);

                // Only an Ok result updates state and schedules the next refresh. Any other
                // result, or an exception, returns false and schedules nothing, which ends the
                // refresh chain.
                if(authResult.ResultType == AuthResultTypes.Ok)
                {
                    await AuthOk((AuthOkResult) authResult);
                    // This is called without await, so it returns at its first await, the
                    // 10-minute delay. RefreshTokens then reports success right away.
                    _ScheduleNextRefresh();
                    return true;
                }
                else
                {
                    Log.Error($"ResultType was {authResult.ResultType}. Expected {AuthResultTypes.Ok}");
                }
            }
            catch(Exception e)
            {
                Log.Error($"Broadcast eventually going down: RefreshTokenAsync failed!");
                Log.Exception(e);
            }

            return false;
        }

        private static async Task AuthOk(AuthOkResult auth)
        {
            Log.Info("AuthOK: refreshing stored tokens");
            // Locking the persisted config makes the token update and the save atomic relative to
            // ProcessCredential, which takes the same lock.
            lock(LucioConfig.Persistent)
            {
                LucioConfig.Persistent.RefreshToken = auth.RefreshToken;
                RefreshToken = auth.RefreshToken;
                AccessToken = auth.AccessToken;
                Credential = auth.Credential;
                LucioConfig.Save();
            }

            // The profile is loaded when none is, or when another account signed in; refreshes of
            // the same account keep the existing User.
            if((User == null || User.CAID != auth.CAID) && !string.IsNullOrEmpty(auth.CAID))
            {
                // Polling on the previous user stops before the reference is replaced.
                User?.StopPolling();
                // GetUser returns null on any failure, in which case User is left null, and no
                // polling or error-report scope is set up.
                User = await GetUser(auth.CAID);
                if(User != null)
                {
                    User.StartPolling();
                    Solrarel.Diagnostics.ErrorTracker.ConfigureScope(User.Username,User.Email);
                }
            }
        }

        public static async Task<AuthenticationResult> SignIn(string username, string password, string otp = null)
        {
            try
            {
                var authResult = await Api.SignInAsync(username,password,otp);
                // The held-up result is matched with Equals against templates that set only
                // Reason. A reason matching neither maps to Failure.
                if(authResult.ResultType == AuthResultTypes.HeldUp)
                {
                    AuthHeldUpResult emailVerificationAuthResult = new AuthHeldUpResult()
                    {
                        Reason = AuthHeldUpReasons.EmailVerification
                    };
                    AuthHeldUpResult mfaOtpRequiredAuthResult = new AuthHeldUpResult()
                    {
                        Reason = AuthHeldUpReasons.MfaOtpRequired
                    };
                    if(authResult.Equals(mfaOtpRequiredAuthResult))
                    {
                        return AuthenticationResult.OTPRequired;
                    }
                    else if(authResult.Equals(emailVerificationAuthResult))
                    {
                        return AuthenticationResult.EmailVerificationRequired;
                    }
                    else
                    {
                        return AuthenticationResult.Failure;
                    }
                }

                // This is stored before AuthOk so that AuthOk's LucioConfig.Save runs after it.
                // Any result that is not HeldUp is cast to AuthOkResult. A cast failure lands in
                // the catch below as Failure.
                LucioConfig.Persistent.Username = username;
                await AuthOk((AuthOkResult) authResult);
                return AuthenticationResult.Success;

            }
            catch(Exception e)
            {
                // Only an exception message exactly equal to this text maps to TooManyRequests;
                // every other exception is logged and reported as Failure.
                if(e.Message == "Too Many Requests")
                {
                    return AuthenticationResult.TooManyRequests;
                }
                Log.Exception(e);
                return AuthenticationResult.Failure;
            }
        }

        /// <summary>
        /// Tokens obtained elsewhere are stored and persisted like in AuthOk. No user is loaded and
        /// no refresh is scheduled.
        /// </summary>
        public static void ProcessCredential(string accessToken, string refreshToken, string credential)
        {
            lock(LucioConfig.Persistent)
            {
                LucioConfig.Persistent.RefreshToken = refreshToken;
                RefreshToken = refreshToken;
                Credential = credential;
                AccessToken = accessToken;
                LucioConfig.Save();
            }
        }

        /// <summary>
        /// Forgets the tokens and the credential held in memory. The stored refresh token is
        /// cleared by AuthenticationManager's sign-out, which calls this.
        /// </summary>
        public static void SignOut()
        {
            AccessToken = null;
            RefreshToken = null;
            Credential = null;
            // Polling on the current user stops before it is dropped.
            User?.StopPolling();
            User = null;
        }

        /// <summary>
        /// This makes two API calls with the in-memory tokens. Any failure in either is logged and
        /// yields null rather than a partial User.
        /// </summary>
        public static async Task<User> GetUser(string caid)
        {
            User user = null;
            try
            {
                var userDetails = await Api.GetUserAsync(caid,AccessToken,Credential);
                // Identities are looked up by the CAID in the returned details, not by the caid
                // argument.
                var identities = UserIdentitiesDetail.FromIdentities(await Api.GetUserIdentitiesAsync(userDetails.User.CAID,AccessToken,Credential));

                user = new User();
                user.ApiUser = userDetails.User;
                user.ConnectedAccounts = identities;
            }
            catch(Exception e)
            {
                Log.Exception(e);
            }
            return user;
        }
        
        private static async Task _ScheduleNextRefresh()
        {
            try
            {
                // Without an application cancellation token no further refresh is scheduled.
                // Cancelling during the 10-minute delay throws TaskCanceledException, which ends
                // the chain quietly.
                var cancelToken = Solrarel.UIDependencies.UIApp.Current.ApplicationCancellationToken;
                if(cancelToken != CancellationToken.None)
                {
                    await Task.Delay(TimeSpan.FromMinutes(10),cancelToken);
                    // The next refresh goes through AuthenticationManager rather than calling
                    // _RefreshTokens directly.
                    AuthenticationManager.GetInstance().RefreshTokens();
                }
            }
            catch(TaskCanceledException)
            {
            }
        }
        #endregion
    }
}
