/*
 * Dialog for reporting a user. Choosing a reason radio button enables Submit. Submit posts the
 * report and blocks until it finishes, then either confirms and closes the window or warns and
 * re-enables Submit so the user can retry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using solrarel.Properties;
using Solrarel;
using Solrarel.Diagnostics;
using Solrarel.Net.RestApi;

namespace solrarel
{
    public partial class ReportWindow : Window
    {
        /// <summary>
        /// Keys must match the radio buttons' XAML Name values. A checked radio whose Name is
        /// missing here makes the lookup in Radio_Checked throw KeyNotFoundException. The values
        /// are the reason codes sent with the report.
        /// </summary>
        private static readonly Dictionary<string, string> _reportReasons = new Dictionary<string, string>
        {
            { "HarassmentRadio", "HARASSMENT_OR_TROLLING" },
            { "InappropriateRadio", "INAPPROPRIATE_CONTENT" },
            { "ViolenceRadio", "VIOLENCE_OR_SELF_HARM" },
            { "SpamRadio", "SPAM" },
            { "OtherRadio", "OTHER" }
        };

        private string _caid;
        private string _username;
        private string _selectedReason;

        public ReportWindow(string username, string caid)
        {
            InitializeComponent();

            this._username = username;
            this._caid = caid;

            ReportTitle.Text = string.Format(Properties.Resources.ReportUser, this._username);
            ReportInstruction.Text = string.Format(Properties.Resources.ReportUserInstruction, this._username);

            // Submit stays off until Radio_Checked runs, so _selectedReason is set before any
            // report can be posted.
            this.Submit.IsEnabled = false;
        }

        private void Radio_Checked(object sender, RoutedEventArgs e)
        {
            this.Submit.IsEnabled = true;

            var radio = (RadioButton)sender;
            this._selectedReason = _reportReasons[radio.Name];
        }

        private void DescriptionText_GotFocus(object sender, RoutedEventArgs e)
        {
            this.DescriptionPlaceholder.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The placeholder comes back only if the box is empty or holds only whitespace.
        /// </summary>
        private void DescriptionText_LostFocus(object sender, RoutedEventArgs e)
        {
            var hasText = !string.IsNullOrWhiteSpace(this.DescriptionText.Text);
            this.DescriptionPlaceholder.Visibility = hasText ? Visibility.Hidden : Visibility.Visible;
        }

        /// <summary>
        /// Returns null for null, empty or whitespace-only input: "  " gives null, while " a " is
        /// returned unchanged.
        /// </summary>
        private static string Nullify(string orig)
        {
            return !string.IsNullOrWhiteSpace(orig) ? orig : null;
        }

        /// <summary>
        /// Null or empty input is returned as it is. For example, "abcdef" with max 3 gives "abc",
        /// and "ab" with max 3 stays "ab".
        /// </summary>
        private static string Truncate(string orig, int max)
        {
            if(string.IsNullOrEmpty(orig))
            {
                return orig;
            }

            if(orig.Length > max)
            {
                return orig.Substring(0, max);
            }

            return orig;
        }

        /// <summary>
        /// While the request runs, Submit is disabled and PreventClose cancels every attempt to
        /// close the window. Task.Run moves the async call onto the thread pool, and Wait then
        /// blocks the UI thread until it completes. A failure surfaces from Wait as an
        /// AggregateException and is caught below.
        /// </summary>
        private void Submit_Click(object sender, RoutedEventArgs e)
        {
            this.Submit.IsEnabled = false;
            this.Closing += this.PreventClose;

            try
            {
                string stageUrl = HttpUtilities.StageURL(SolrarelUser.User.Username);

                string descriptionTextValue = this.DescriptionText.Text;

                Task.Run(() => Api.PostUserReportAsync(this._caid, stageUrl, this._selectedReason, descriptionTextValue, SolrarelUser.AccessToken, SolrarelUser.Credential)).Wait();
                NotificationWindow.Info(Properties.Resources.ReportSentTitle, string.Format(Properties.Resources.ReportSentMessage, this._username.ToUpper()));
                // The handler must be removed before Close, or PreventClose would cancel the
                // close.
                this.Closing -= this.PreventClose;
                this.Close();
                // Returning here skips the failure path below, which runs only after an exception.
                return;
            }
            catch(Exception ex)
            {
                Log.Exception(ex);
            }

            NotificationWindow.Warning(Properties.Resources.ReportFailedTitle, Properties.Resources.ReportFailedMessage);
            // Unhooking PreventClose and re-enabling Submit lets the user retry or dismiss the
            // window.
            this.Closing -= this.PreventClose;
            this.Submit.IsEnabled = true;
        }

        private void PreventClose(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
        }
    }
}
