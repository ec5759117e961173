/*
 * Asks for a one-time verification code and hands it, with the username and password it was
 * constructed with, to AuthenticationManager.Authenticate. The window closes itself before
 * authenticating. A close started any other way (for example the title bar) goes back to the
 * sign-in window in the EnteringOTP state instead. The isClosingSelf flag tells the two cases
 * apart.
 */
using Solrarel;
using Solrarel.UIDependencies;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace solrarel
{
    /// <summary>
    /// Interaction logic for OTPWindow.xaml
    /// </summary>
    public partial class OTPWindow : Window, IUIOTPWindow
    {

        private string _username;
        private string _password;
        private bool isClosingSelf;

        public OTPWindow(string username, string password, bool wasFailed)
        {
            _username = username;
            _password = password;
            InitializeComponent();

            Closing += OTPWindow_Closing;

            CodeText.Focus();

            // wasFailed selects between the normal prompt and a red error line after a rejected
            // code.
            if (!wasFailed)
            {
                MessageText.Text = "A verification code was sent to your email address.";
            }
            else
            {
                MessageText.Text = "Incorrect Code";
                MessageText.Foreground = Brushes.Red;
            }
        }

        private void OTPWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!isClosingSelf)
            {
                UIWindowController.ShowSignIn(AuthenticationState.EnteringOTP);
            }
        }

        private void DoSignIn(string otp)
        {
            // Set before Close because Close raises Closing synchronously. Without it, the handler
            // would also reopen the sign-in window.
            isClosingSelf = true;
            Close();
            AuthenticationManager.GetInstance().Authenticate(_username, _password, otp);
        }

        private void SignIn_Click(object sender, RoutedEventArgs e)
        {
            DoSignIn(CodeText.Text.Trim());
            e.Handled = true;
        }

        private void NeedHelpText_MouseUp(object sender, MouseButtonEventArgs e)
        {
            HttpUtilities.LaunchBrowser(new Uri(solrarel.Properties.Resources.http_MultifactorHelp));
        }

        private void EmailNewCodeText_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Requesting a new code takes the same path as signing in, but with a null code
            // instead of typed text.
            DoSignIn(null);
            e.Handled = true;
        }

        private void CodeText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Sign-in stays disabled and the placeholder stays visible while the box is empty or
            // whitespace.
            var hasText =  !string.IsNullOrWhiteSpace(CodeText.Text);
            SignIn.IsEnabled = hasText;
            CodePlaceholder.Visibility = hasText ? Visibility.Hidden : Visibility.Visible;
        }

        void IUIOTPWindow.Show()
        {
            Show();
        }
    }
}
