using Newtonsoft.Json;
using System.ComponentModel;
using static Solrarel.StringExtensions;

namespace Solrarel.Net.RestApi
{
    /// <summary>
    /// An object representing the details of a Solrarel sign in request.
    /// </summary>
    class SignInRequest : INotifyPropertyChanged
    {
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the account details.
        /// </summary>
        [JsonProperty("account")]
        public AccountDetails Account { get; set; }

        /// <summary>
        /// Gets or sets the multifactor authentication details.
        /// </summary>
        [JsonProperty("mfa")]
        public MultifactorAuthenticationDetails MultifactorAuthentication { get; set; }       

        /// <summary>
        /// Creates a new <see cref="SignInRequest"/> with specified values.
        /// </summary>
        /// <param name="username"> Specify this value to set the <see cref="AccountDetails.Username"/> property.</param>
        /// <param name="password"> Specify this value to set the <see cref="AccountDetails.Password"/> property.</param>
        /// <param name="otp"> Specify this value to set the <see cref="MultifactorAuthenticationDetails.Otp"/> property.</param>
        /// <returns></returns>
        public static SignInRequest Create(string username = default, string password = default, string otp = default)
        {
            // Both nested objects are always created, so the serialized request always contains
            // "account" and "mfa" objects even when every argument is left at its default. The
            // values inside them are whatever GetValueOrNull returns.
            return new SignInRequest
            {
                Account = new SignInRequest.AccountDetails
                {
                    Username = username.GetValueOrNull(),
                    Password = password.GetValueOrNull(),
                },
                MultifactorAuthentication = new SignInRequest.MultifactorAuthenticationDetails
                {
                    Otp = otp.GetValueOrNull()
                },
            };
        }

        /// <summary>
        /// The null check is needed because the event is null while nothing is subscribed, and
        /// invoking it would throw.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// An object representing the account details.
        /// </summary>
        public class AccountDetails : INotifyPropertyChanged
        {
            /// <summary>
            /// Occurs when a property value changes.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Gets or sets the username.
            /// </summary>
            [JsonProperty("username")]
            public string Username { get; set; }

            /// <summary>
            /// Gets or sets the password.
            /// </summary>
            [JsonProperty("password")]
            public string Password { get; set; }

            /// <summary>
            /// As in the outer class, the event is raised only when a handler is attached.
            /// </summary>
            private void NotifyPropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }

        /// <summary>
        /// An object representing the multifactor authentication details.
        /// </summary>
        public class MultifactorAuthenticationDetails : INotifyPropertyChanged
        {
            /// <summary>
            /// Occurs when a property value changes.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Gets or sets the one time passcode.
            /// </summary>
            [JsonProperty("otp")]
            public string Otp { get; set; }

            /// <summary>
            /// As in the outer class, the event is raised only when a handler is attached.
            /// </summary>
            private void NotifyPropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }
    }
}
