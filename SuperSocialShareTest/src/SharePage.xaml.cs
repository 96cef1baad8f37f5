/*
 * Shows a share screen for the network in App.SocialType and posts text, or text with a bundled
 * image, through App.CurrentClient. The app-bar button starts the share and turns on the
 * system-tray progress indicator. The client's ShareCompleted event, hooked in the constructor,
 * turns the indicator off and reports the outcome.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using Microsoft.Phone.Controls;
using SuperSocialShare.Clients;
using SuperSocialShare;
using Microsoft.Phone.Shell;
using System.Windows.Threading;

namespace SuperSocialShareTest
{
    public partial class SharePage : PhoneApplicationPage
    {
        public SharePage()
        {
            InitializeComponent();

            // Stays empty for a SocialType with no case below, which leaves the title blank.
            string tip = string.Empty;
            switch (App.SocialType)
            {
                case SocialType.Sina:
                    tip = "分享到新浪微博";
                    break;
                case SocialType.Renren:
                    tip = "分享到人人网";
                    break;
                case SocialType.Tencent:
                    tip = "分享到腾讯微博";
                    break;
                case SocialType.KaiXin:
                    tip = "分享到开心网";
                    break;
                case SocialType.SoHu:
                    tip = "分享到搜狐微博";
                    break;
                case SocialType.NetEase:
                    tip = "分享到网易微博";
                    break;
            }

            ShareTitle.Text = tip;

            // The page listens on the shared client; the result of a share is reported through
            // this handler, not returned by the share calls.
            App.CurrentClient.ShareCompleted += new SocialClient.ShareCompletedEventHandler(CurrentClient_ShareCompleted);

            // Text from App.ShareText is filled in only when it is non-empty; otherwise the box
            // keeps its initial content.
            if (!string.IsNullOrEmpty(App.ShareText))
            {
                ShareTextBox.Text = App.ShareText;
            }
        }

        void CurrentClient_ShareCompleted(object sender, AsyncEventArgs e)
        {
            string tip = string.Empty;

            // A null Error means success; otherwise the error's message is appended to the failure
            // text.
            if (e.Error == null)
            {
                tip = "分享成功！";
            }
            else
            {
                tip = "分享失败，error:" + e.Error.Message;
            }

            // Hiding the indicator and showing the result are posted to the dispatcher so they run
            // on the UI thread.
            this.Dispatcher.BeginInvoke(() =>
            {
                ProgressIndicator progressIndicator = SystemTray.GetProgressIndicator(this);
                progressIndicator.IsVisible = false;

                MessageBox.Show(tip);
            });
        }

        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            // An empty text box does nothing: no indicator is shown and no share call is made.
            if (ShareTextBox.Text.Length > 0)
            {
                ProgressIndicator progressIndicator = SystemTray.GetProgressIndicator(this);
                progressIndicator.IsVisible = true;

                // IsChecked is a nullable bool, so comparing it with true treats an indeterminate
                // null as unchecked and shares the text alone.
                if (ShareImageOption.IsChecked == true)
                {
                    var resInfo = App.GetResourceStream(new Uri("Assets/00141832.jpg", UriKind.Relative));

                    if (resInfo != null && resInfo.Stream != null)
                    {
                        var stream = resInfo.Stream;
                        try
                        {
                            // The whole resource stream is read into a buffer sized by its Length
                            // and passed to the client as raw bytes.
                            var data = new byte[stream.Length];
                            System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);
                            reader.Read(data, 0, data.Length);

                            App.CurrentClient.ShareTextWithImage(ShareTextBox.Text, data);
                        }
                        finally
                        {
                            // Disposed in finally, so the stream is released even if reading or
                            // the share call throws.
                            if (stream != null) stream.Dispose();
                        }
                    }
                }
                else
                {
                    App.CurrentClient.ShareText(ShareTextBox.Text);
                }
            }
        }
    }
}
