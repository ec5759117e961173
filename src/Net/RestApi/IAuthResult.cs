/*
 * Sign-in result shape: each result is Ok or HeldUp, and a separate enum lists the reasons a
 * result can be held up.
 */
namespace Solrarel.Net.RestApi
{
    public enum AuthResultTypes
    {
        Ok,
        HeldUp
    }

    public enum AuthHeldUpReasons
    {
        LegalAcceptanceRequired,
        EmailVerification,
        MfaOtpRequired
    }

    public interface IAuthResult
    {
        AuthResultTypes ResultType { get; }
    }
}
