/*
 * Sign-in window that prefills the last username, enables the sign-in button only when both fields
 * hold text, and on sign-in closes itself and hands the credentials to AuthenticationManager.
 * Closing the window any other way starts the application shutdown sequence, so _isSigningIn must
 * be set before Close is called. Other code can switch the header area between the logo, an
 * incorrect-login message, a too-many-requests message and a resend-verification panel. That
 * panel's link posts a resend request once and re-arms only if the request fails.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Solrarel.Configuration;
using Solrarel.Diagnostics;
using Solrarel.UIDependencies;
using Solrarel.Properties;
using solrarel;
using Solrarel.Net.RestApi;

namespace solrarel
{
  public partial class AuthenticationWindow : Window, Solrarel.UIDependencies.IUIAuthenticationWindow
  {
    /// <summary>
    /// Address shown in the resend panel; set by ShowResendVerification and read by the resend
    /// click handler and SendFailed.
    /// </summary>
    private string _resendAddress;
    /// <summary>
    /// True while a resend request is in flight and after one succeeds; only SendFailed clears it,
    /// so one successful resend disables the link for the life of the window.
    /// </summary>
    private bool _sent = false;
    private bool _isSigningIn = false;

    public AuthenticationWindow(bool showFailure = false)
    {
      InitializeComponent();
      Closing += this.AuthenticationWindow_Closing;
      this.Username.Text = LucioConfig.Persistent.Username;
      // Used when reopening after a failed attempt: the error message takes the logo's place in
      // the header area.
      if (showFailure)
      {
        this.IncorrectLoginMessage.Visibility = Visibility.Visible;
        this.SolrarelTextLogo.Visibility = Visibility.Hidden;
        this.TooManyRequestsMessage.Visibility = Visibility.Hidden;
      }
    }

    private void AuthenticationWindow_Closing(object sender, CancelEventArgs e)
    {
      // Only shut down Broadcaster when closing through pressing the red "X" at top right.
      // Canceling event when closing is dangerous because Windows might attempt shut down.
      if (!_isSigningIn)
      {
        UIApp.Current.StartShutdownSequence();
      }
    }

    public void ShowTooManyRequestsMessage()
    {
      this.SolrarelTextLogo.Visibility = Visibility.Hidden;
      this.IncorrectLoginMessage.Visibility = Visibility.Hidden;
      this.TooManyRequestsMessage.Visibility = Visibility.Visible;
    }

   public void ShowResendVerification(string userEmail)
    {
      SolrarelTextLogo.Visibility = Visibility.Hidden;
      IncorrectLoginMessage.Visibility = Visibility.Hidden;
      TooManyRequestsMessage.Visibility = Visibility.Hidden;
      ResendEmailPanel.Visibility = Visibility.Visible;
      _resendAddress = userEmail;
      ResendEmailPrompt.Text = Properties.Resources.VerifyEmailTitle;
      ResendEmailMessage.Text = string.Format(Properties.Resources.VerifyEmailInstruction, _resendAddress);
    }

    private async void ResendEmailLink_Click(object sender, RoutedEventArgs e)
    {
      // Prevent rapid clicking
      if (_sent)
      {
        return;
      }
      // Set before the await, so clicks that arrive while the request is pending return at the
      // check above.
      _sent = true;
      ResendEmailLink.Cursor = Cursors.Arrow;
      ResendEmailMessage.Text = "Sending…";

      string host = string.Empty;
      try
      {
        // A parse failure is only logged; the resend request below still runs.
        MailAddress email = new MailAddress(_resendAddress);
        host = email.Host;
      }
      catch (Exception ex)
      {
        Log.Error($"Failed to parse email address. {ex}");
      }

      try
      {
        await Api.PostAccountResendVerificationAsync(SolrarelUser.AccessToken, SolrarelUser.Credential);
        ResendEmailPrompt.Text = Properties.Resources.VerifyEmailSent;
        ResendEmailMessage.Text = string.Format(Properties.Resources.VerifyEmailMessage, _resendAddress);
        Log.Info("Resend verification email succeeded");
      }
      catch (Exception ex)
      {
        // Restores the hand cursor and clears _sent so the user can try again.
        SendFailed();
        Log.Error($"Resent verification request failed. {ex}");
      }
    }

    private void SendFailed()
    {
      _sent = false;
      ResendEmailLink.Cursor = Cursors.Hand;
      ResendEmailPrompt.Text = Properties.Resources.VerifyEmailFailed;
      ResendEmailMessage.Text = string.Format(Properties.Resources.VerifyEmailInstruction, _resendAddress);
    }

    private void ForgotPassword_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      HttpUtilities.LaunchBrowser(Properties.Resources.ForgotPasswordLink);
      e.Handled = true;
    }

    private void Chrome_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      // DragMove lets the user move the window by dragging this element.
      this.DragMove();
      e.Handled = true;
    }

    private void Username_GotFocus(object sender, RoutedEventArgs e)
    {
      this.UsernameDefaultText.Visibility = Visibility.Hidden;
    }

    private void Username_LostFocus(object sender, RoutedEventArgs e)
    {
      // The hint reappears only if the field is empty or whitespace when focus leaves.
      if (string.IsNullOrWhiteSpace((sender as System.Windows.Controls.TextBox).Text))
      {
        this.UsernameDefaultText.Visibility = Visibility.Visible;
      }
    }

    private void Password_GotFocus(object sender, RoutedEventArgs e)
    {
      this.PasswordDefaultText.Visibility = Visibility.Hidden;
    }

    private void Password_LostFocus(object sender, RoutedEventArgs e)
    {
      if (string.IsNullOrWhiteSpace((sender as System.Windows.Controls.PasswordBox).Password))
      {
        this.PasswordDefaultText.Visibility = Visibility.Visible;
      }
    }

    private void _UpdateSignInButtonState()
    {
      // Whitespace-only input counts as empty: username "a" with password "   " leaves the button
      // disabled.
      bool shouldBeEnabled = !string.IsNullOrWhiteSpace(this.Username.Text) && !string.IsNullOrWhiteSpace(this.Password.Password);
      this.SignIn.IsEnabled = shouldBeEnabled;    
    }

    private void Password_PasswordChanged(object sender, RoutedEventArgs e)
    {
      _UpdateSignInButtonState();
      e.Handled = true;
    }

    private void Username_TextChanged(object sender, TextChangedEventArgs e)
    {
      _UpdateSignInButtonState();
      e.Handled = true;
    }

    private void SignIn_Click(object sender, RoutedEventArgs e)
    {
      // Set before Close because Close raises Closing synchronously; without it the closing
      // handler would start shutdown instead of letting sign-in proceed.
      _isSigningIn = true;
      this.Close();
      AuthenticationManager.GetInstance().Authenticate(this.Username.Text, this.Password.Password);
      e.Handled = true;
    }

    private void SignUpLink_Click(object sender, RoutedEventArgs e)
    {
      HttpUtilities.LaunchBrowser(Properties.Resources.w3_SignUp);
    }

    // IUIAuthenticationWindow
    void Solrarel.UIDependencies.IUIAuthenticationWindow.Show()
    {
      Show();
    }
  }
}
