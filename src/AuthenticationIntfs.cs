/*
 * Three enums for sign-in: the session states, the events that move a session between states, and
 * the outcomes of a sign-in attempt.
 */
namespace solrarel
{
    public enum AuthenticationState
    {
        Uninitialized,
        NotAuthenticated,
        RefreshingTokens,
        Authenticating,
        AuthenticatingOTP,
        Authenticated,
        EnteringOTP,
        TooManyRequests,
        EmailVerificationRequired
    }

    /// <summary>
    /// Events that drive the authentication state machine.
    /// </summary>
    public enum AuthenticationEvent
    {
        Initialize,
        Authenticate,
        OperationFailed,
        OperationSucceded,
        OTPRequired,
        OTPFailed,
        EmailVerificationRequired,
        TooManyRequests,
        SignOut,
        TokenFailure,
        TokenRefresh
    }

    /// <summary>
    /// Members with the same name have different values in different enums. For example,
    /// TooManyRequests is 4 here but 7 in AuthenticationEvent, so map between enums by name rather
    /// than by casting.
    /// </summary>
    public enum AuthenticationResult
    {
        Success,
        Failure,
        EmailVerificationRequired,
        OTPRequired,
        TooManyRequests
    }
}
