using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Solrarel.Configuration;
using Solrarel.Diagnostics;
using Solrarel.Net.RestApi;

using solrarel.Properties;
using Solrarel.UIDependencies;

using System.Windows;
using Solrarel.Media;

namespace solrarel
{
    /// <summary>
    /// Sign-in lifecycle driven by one state machine keyed on AuthenticationState and
    /// AuthenticationEvent; event data is a string dictionary carrying the credentials under
    /// "__username__", "__password__" and "__otp__".
    /// </summary>
    public class AuthenticationManager
    {
        public static AuthenticationManager GetInstance()
        {
            return _singleton;
        }

        /// <summary>
        /// True until the first transition into Authenticated after launch or after NotAuthenticated;
        /// it decides whether the tray icon and launch flow run once.
        /// </summary>
        private bool FirstAuth { get; set; }

        #region State Machine

        private StateMachine<AuthenticationState, AuthenticationEvent, Dictionary<string, string>> _stateMachine =
            new StateMachine<AuthenticationState, AuthenticationEvent, Dictionary<string, string>>(
                "Auth",
                AuthenticationState.Uninitialized,
                true);

        private AuthenticationManager()
        {
            // Uninitialized only leaves through Initialize, so the first Authenticate call starts
            // the machine instead of signing in.
            _stateMachine.RegisterStateTransitionHandler(
                AuthenticationState.Uninitialized,
                AuthenticationEvent.Initialize,
                _InitializeStateMachine);

            // Any successful operation, whether a refresh or a sign-in, lands in Authenticated
            // from whatever state it started in.
            _stateMachine.RegisterDefaultStateTransition(
                AuthenticationEvent.OperationSucceded,
                AuthenticationState.Authenticated);

            _stateMachine.RegisterDefaultStateTransitionHandler(
                AuthenticationEvent.OperationFailed,
                _OperationFailed);

            _stateMachine.RegisterStateTransitionHandler(
                AuthenticationState.Authenticated,
                AuthenticationEvent.TokenFailure,
                _TokenFailure);

            _stateMachine.RegisterStateTransitionHandler(
                AuthenticationState.Authenticated,
                AuthenticationEvent.TokenRefresh,
                _TokenRefresh);

            _stateMachine.RegisterStateTransitionHandler(
                AuthenticationState.NotAuthenticated,
                AuthenticationEvent.Authenticate,
                _Authenticate);

            _stateMachine.RegisterStateTransitionHandler(
                AuthenticationState.EnteringOTP,
                AuthenticationEvent.Authenticate,
                _Authenticate);

            _stateMachine.RegisterStateTransitionHandler(
                AuthenticationState.Authenticating,
                AuthenticationEvent.OTPRequired,
                _GetOTP);

            // A failed OTP attempt stays in EnteringOTP and shows the OTP window again instead of
            // falling back to sign-in.
            _stateMachine.RegisterStateTransitionHandler(
                AuthenticationState.EnteringOTP,
                AuthenticationEvent.OperationFailed,
                _GetOTP);

            _stateMachine.RegisterStateTransitionHandler(
                AuthenticationState.Authenticating,
                AuthenticationEvent.EmailVerificationRequired,
                _GetEmailVerification);

            _stateMachine.RegisterStateTransitionHandler(
                AuthenticationState.EmailVerificationRequired,
                AuthenticationEvent.Authenticate,
                _Authenticate);

            _stateMachine.RegisterStateTransitionHandler(
                AuthenticationState.Authenticating,
                AuthenticationEvent.TooManyRequests,
                _TooManyRequests);

            _stateMachine.RegisterStateTransitionHandler(
                AuthenticationState.TooManyRequests,
                AuthenticationEvent.Authenticate,
                _Authenticate);


            // Sign-out is accepted from every state.
            _stateMachine.RegisterDefaultStateTransitionHandler(
                AuthenticationEvent.SignOut,
                _SignOut);

            _stateMachine.RegisterNotificationHandlerForState(
                AuthenticationState.NotAuthenticated,
                _NotAuthenticated);

            _stateMachine.RegisterNotificationHandlerForState(
                AuthenticationState.Authenticated,
                _Authenticated);
        }

        /// <summary>
        /// Returns null when either credential is blank; handlers then see no options and fall
        /// through to NotAuthenticated, or fail a TryGetValue call on null.
        /// </summary>
        private Dictionary<string, string> authEventDict(string username, string password, string otp = null)
        {
            if(string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password))
            {
                Log.Debug("Trying to authenticate with missing username or password");
                return null;
            }

            Dictionary<string, string> eventData = 
                new Dictionary<string, string>()
                {
                    { "__username__", username },
                    { "__password__", password }
                };

            // The key is only added for a non-blank code, so its absence is what marks a plain
            // password sign-in.
            if(!string.IsNullOrWhiteSpace(otp))
            {
                eventData["__otp__"] = otp;
            }

            return eventData;
        }

        public void Authenticate(string username, string password, string otp = null)
        {
            // The first call only initializes and ignores the given credentials; a caller must
            // call again to actually sign in.
            if(AuthenticationState.Uninitialized == _stateMachine.CurrentState)
            {
                _stateMachine.ProcessEvent(AuthenticationEvent.Initialize);
            }
            else
            {
                _stateMachine.ProcessEvent(
                    AuthenticationEvent.Authenticate,
                    authEventDict(username, password, otp));
            }
        }

        public void SignOut()
        {
            _stateMachine.ProcessEvent(AuthenticationEvent.SignOut);
        }

        public void RefreshTokens()
        {
            _stateMachine.ProcessEvent(AuthenticationEvent.TokenRefresh);
        }

        /// <summary>
        /// async void: the deletion is fire-and-forget, and any failure it raises goes unobserved
        /// by the sign-out path.
        /// </summary>
        private static async void _DeleteRefreshToken()
        {
            await Api.DeleteTokenAsync(LucioConfig.Persistent.RefreshToken).ConfigureAwait(false);
        }

        private AuthenticationState _SignOut(
            AuthenticationEvent evt,
            Dictionary<string, string> options)
        {   
            // Call in the background
            _DeleteRefreshToken();

            // The stored token is cleared before saving, so the next launch starts in
            // NotAuthenticated.
            LucioConfig.Persistent.RefreshToken = string.Empty;
           
            SolrarelUser.SignOut();
            LucioConfig.Save();

            SolrarelUser.User = null;
            // The next successful sign-in is treated as a first sign-in again.
            FirstAuth = true;

            return AuthenticationState.NotAuthenticated;
        }

        private AuthenticationState _InitializeStateMachine(
            AuthenticationEvent evt,
            Dictionary<string, string> options)
        {
            FirstAuth = true; // First authentication since application launch

            if (String.IsNullOrWhiteSpace(SolrarelUser.RefreshToken))
            {
                return AuthenticationState.NotAuthenticated;
            }
            else
            {
                // The refresh runs in the background and posts OperationSucceded or
                // OperationFailed when it finishes; until then the state is RefreshingTokens.
                _RefreshTokensAsync();
                return AuthenticationState.RefreshingTokens;
            }
        }

        private AuthenticationState _TokenFailure(
            AuthenticationEvent evt,
            Dictionary<string, string> options)
        {
            _RefreshTokensAsync();
            return AuthenticationState.RefreshingTokens;
        }

        private AuthenticationState _TokenRefresh(
            AuthenticationEvent evt,
            Dictionary<string, string> options)
        {
            _RefreshTokensAsync();
            return AuthenticationState.RefreshingTokens;
        }

        private AuthenticationState _Authenticate(
            AuthenticationEvent evt,
            Dictionary<string, string> options)
        {
            if (null != options)
            {
                string username;
                string password;
                if(    options.TryGetValue("__username__", out username)
                    && options.TryGetValue("__password__", out password))
                {
                    string otp;
                    options.TryGetValue("__otp__", out otp);

                    _AuthenticateAsync(username, password, otp);

                    // A present OTP moves to AuthenticatingOTP so that _OperationFailed can tell a
                    // rejected code from a rejected password.
                    if(null != otp)
                    {
                        return AuthenticationState.AuthenticatingOTP;
                    }
                    return AuthenticationState.Authenticating;
                }
            }

            return AuthenticationState.NotAuthenticated;
        }

        private async void _RefreshTokensAsync()
        {
            // The short delay lets the current transition return and set the new state before the
            // result event is processed.
            await Task.Delay(10);
            AuthenticationEvent result =
                await SolrarelUser.RefreshTokens() ?
                    AuthenticationEvent.OperationSucceded :
                    AuthenticationEvent.OperationFailed;

            _stateMachine.ProcessEvent(result);
        }

        private async void _AuthenticateAsync(string username, string password, string otp = null)
        {
            await Task.Delay(10);
            AuthenticationResult result = await SolrarelUser.SignIn(username, password, otp);
            AuthenticationEvent evt = AuthenticationEvent.OperationFailed;
            switch(result)
            {
                case AuthenticationResult.Success:
                    evt = AuthenticationEvent.OperationSucceded;
                    break;
                case AuthenticationResult.EmailVerificationRequired:
                    evt = AuthenticationEvent.EmailVerificationRequired;
                    break;
                case AuthenticationResult.TooManyRequests:
                    evt = AuthenticationEvent.TooManyRequests;
                    break;
                case AuthenticationResult.OTPRequired:
                    evt = AuthenticationEvent.OTPRequired;
                    authEventDict(username, password);
                    break;
            }
            
           
            // The credentials are re-sent with every result so the OTP, email-verification and
            // rate-limit handlers can read them.
            _stateMachine.ProcessEvent(
                evt,
                authEventDict(username, password));
        }

        private AuthenticationState _OperationFailed(
            AuthenticationEvent evt,
            Dictionary<string, string> options)
        {
            string username;
            string password;
            // Only a failure while checking an OTP reopens the OTP window; every other failure
            // goes back to sign-in.
            if( AuthenticationState.AuthenticatingOTP == _stateMachine.CurrentState &&
                null != options &&
                options.TryGetValue("__username__", out username) &&
                options.TryGetValue("__password__", out password))
            {
                UIWindowController.ShowOTP(username, password, true);

                return AuthenticationState.EnteringOTP;
            }

            return AuthenticationState.NotAuthenticated;
        }

        private void _NotAuthenticated(AuthenticationState fromState, AuthenticationState toState)
        {
            // Every way here, a failed token refresh too, leaves the next sign-in a first one, as
            // a sign-out does: the tray icon and launch flow run again. The user stays loaded, so
            // a broadcast still live can end; SolrarelUser.AuthOk loads another account's profile.
            FirstAuth = true;

            UIApp.CurrentApp.RemoveSystemTrayIcon();

            var window = UISolrarelMainWindowController.MainWindow;
            // Closes the main window only when it exists and is showing.
            if (window?.AsWindow.IsVisible == true)
            {
                UISolrarelMainWindowController.CloseMainWindow(false);
            }

            UIWindowController.ShowSignIn(fromState);
        }

        private void _Authenticated(AuthenticationState fromState, AuthenticationState toState)
        {
            // Later refreshes also pass through Authenticated; this guard keeps the tray icon and
            // launch flow to one run per sign-in.
            if (FirstAuth)
            {
                FirstAuth = false;

                UIApp.CurrentApp.CreateSystemTrayIcon();
                // Coming from Authenticating means the user typed credentials; any other source,
                // such as a token refresh or an OTP, takes the relaunch flow.
                if (AuthenticationState.Authenticating == fromState)
                {
                    UIWindowController.FirstLaunchFlow();
                }
                else
                {
                    UIWindowController.RelaunchFlow();
                }
            }
        }

        private AuthenticationState _GetOTP(
            AuthenticationEvent evt,
            Dictionary<string, string> options)
        {
            string username;
            string password;
            if (options.TryGetValue("__username__", out username) &&
                options.TryGetValue("__password__", out password))
            {
                // True when the OTP window is already up, so the window can be told the previous
                // code failed.
                bool wasFailed = AuthenticationState.EnteringOTP == _stateMachine.CurrentState;
                UIWindowController.ShowOTP(username, password, wasFailed);

                return AuthenticationState.EnteringOTP;
            }
            else
            {
                Log.Error("Requesting one time password without username & password");
                return AuthenticationState.NotAuthenticated;
            }
        }

        private AuthenticationState _GetEmailVerification(      
            AuthenticationEvent evt,
            Dictionary<string, string> options)
        {
            string username;
            string password;
            if (options.TryGetValue("__username__", out username) &&
                options.TryGetValue("__password__", out password))
            { 
                // A pending resendEmail wins over the username and is used once, then cleared.
                UIWindowController.ShowResendVerification(!string.IsNullOrEmpty(resendEmail) ? resendEmail : username);

                resendEmail = "";

                return AuthenticationState.EmailVerificationRequired;
            }
            else
            {
                Log.Error("Email verification is required to broadcast");
                return AuthenticationState.NotAuthenticated;
            }
        }

        private AuthenticationState _TooManyRequests(
             AuthenticationEvent evt,
             Dictionary<string, string> options)
        {
            string username;
            string password;
            if (options.TryGetValue("__username__", out username) &&
                options.TryGetValue("__password__", out password))
            {
                UIWindowController.ShowTooManyRequestsMessage();

                return AuthenticationState.TooManyRequests;
            }
            else
            {
                Log.Error("Too many request , please try again later");
                return AuthenticationState.NotAuthenticated;
            }
        }

        #endregion

        private static Once _once = new Once();

        private static AuthenticationManager _singleton = new AuthenticationManager();
        public static String resendEmail = "";

    }
}
