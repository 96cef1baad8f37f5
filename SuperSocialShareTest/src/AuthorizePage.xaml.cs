/*
 * Configures the client chosen on the main page with this app's credentials for its network,
 * starts authorization through the hosted AuthorizeControl, and on success moves on to the share
 * page. The client and network come from App.CurrentClient and App.SocialType, so MainPage must
 * set both before navigating here. A flag set in the completion handler tells OnNavigatedFrom to
 * drop a back-stack entry, so it has to be set before the navigation it triggers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

using Microsoft.Phone.Controls;
using System.Windows.Navigation;
using SuperSocialShare;
using SuperSocialShare.Clients;
using SuperSocialShare.Controls;
using System.Windows.Threading;

namespace SuperSocialShareTest
{
    public partial class AuthorizePage : PhoneApplicationPage
    {
        #region 社区应用申请的账户信息
        /// <summary>
        /// Per-network key, secret and callback URL, copied onto the client by the constructor's
        /// switch.
        /// </summary>
        private const string SinaAppKey = "";
        private const string SinaAppSecret = "";
        private const string SinaCallbackUrl = "";

        private const string TencentAppKey = "";
        private const string TencentAppSecret = "";
        private const string TencentCallbackUrl = "";


        private const string KaixinAppKey = "";
        private const string KaixinAppSecret = "";
        private const string KaixinCallbackUrl = "";

        private const string RenrenAppKey = "";
        private const string RenrenAppSecret = "";
        private const string RenrenCallbackUrl = "";


        private const string SoHuAppKey = "";
        private const string SoHuAppSecret = "";
        private const string SoHuCallbackUrl = "";


        private const string NetEaseAppKey = "";
        private const string NetEaseAppSecret = "";
        private const string NetEaseCallbackUrl = "";
        #endregion

        /// <summary>
        /// Set only by a successful authorization; read in OnNavigatedFrom to decide whether to
        /// trim the back stack.
        /// </summary>
        private bool _authorizeSucceed = false;

        public AuthorizePage()
        {
            InitializeComponent();

            AuthorizeControl.Client = App.CurrentClient;

            // A SocialType with no case below leaves the client's credentials as they were.
            switch(App.SocialType)
            {
                case SocialType.Tencent:
                    AuthorizeControl.Client.ClientId = TencentAppKey;
                    AuthorizeControl.Client.ClientSecret = TencentAppSecret;
                    AuthorizeControl.Client.CallbackUrl = TencentCallbackUrl;
                    break;
                case SocialType.Sina:
                    AuthorizeControl.Client.ClientId = SinaAppKey;
                    AuthorizeControl.Client.ClientSecret = SinaAppSecret;
                    AuthorizeControl.Client.CallbackUrl = SinaCallbackUrl;
                    break;
                case SocialType.KaiXin:
                    AuthorizeControl.Client.ClientId = KaixinAppKey;
                    AuthorizeControl.Client.ClientSecret = KaixinAppSecret;
                    AuthorizeControl.Client.CallbackUrl = KaixinCallbackUrl;
                    break;
                case SocialType.Renren:
                    AuthorizeControl.Client.ClientId = RenrenAppKey;
                    AuthorizeControl.Client.ClientSecret = RenrenAppSecret;
                    AuthorizeControl.Client.CallbackUrl = RenrenCallbackUrl;
                    break;
                case SocialType.SoHu:
                    AuthorizeControl.Client.ClientId = SoHuAppKey;
                    AuthorizeControl.Client.ClientSecret = SoHuAppSecret;
                    AuthorizeControl.Client.CallbackUrl = SoHuCallbackUrl;
                    break;
                case SocialType.NetEase:
                    AuthorizeControl.Client.ClientId = NetEaseAppKey;
                    AuthorizeControl.Client.ClientSecret = NetEaseAppSecret;
                    AuthorizeControl.Client.CallbackUrl = NetEaseCallbackUrl;
                    break;
            }

            // The handler is attached before BeginRequest so that a completion raised by the
            // request cannot be missed.
            AuthorizeControl.AuthorizeCompleted += new AuthorizeControl.AuthorizeCompletedEventHandler(AuthorizeControl_AuthorizeCompleted);
            AuthorizeControl.BeginRequest();
        }

        void AuthorizeControl_AuthorizeCompleted(AsyncEventArgs e)
        {
            // On failure nothing happens: no message is shown and the page stays open.
            if (e.Error == null)
            {
                // Set before the navigation is posted, so it is already true when OnNavigatedFrom
                // runs for that navigation.
                _authorizeSucceed = true;
                // The message box and the navigation are posted to the page's dispatcher so they
                // run on the UI thread, whichever thread raised the event.
                this.Dispatcher.BeginInvoke(() =>
                {
                    MessageBox.Show("Authorize Succeed!");                    

                    this.NavigationService.Navigate(new Uri("/SharePage.xaml", UriKind.Relative));                    
                });
            }            
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // The most recent back entry is removed only after a success and only when the stack
            // has an entry; a failed authorization leaves the back stack untouched.
            if (_authorizeSucceed && NavigationService.CanGoBack)
                NavigationService.RemoveBackEntry();
        }      
    }
}
