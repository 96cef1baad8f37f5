/*
 * Runs a sign-in flow for a social client inside an embedded web browser. BeginRequest subscribes
 * to the client's completion event and opens the client's authorize URL. Each navigation is
 * checked for a redirect carrying a code or access token, and the first match is handed to the
 * client. When the client reports authorize info, it is saved per social type and passed on
 * through AuthorizeCompleted. The indicator shows while a page loads and hides when loading
 * finishes.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using SuperSocialShare;
using SuperSocialShare.Helper;
using SuperSocialShare.Authorize;
using SuperSocialShare.Clients;
using Microsoft.Phone.Controls;
using System.Windows.Navigation;

namespace SuperSocialShare.Controls
{
    /// <summary>
    /// 授权控件
    /// </summary>
    public partial class AuthorizeControl : UserControl
    {
        #region Member Variables
        /// <summary>
        /// Set once a matching redirect has gone to the client; nothing in this control clears it,
        /// so later matching URLs are skipped.
        /// </summary>
        bool _responseHandled = false;
        #endregion

        /// <summary>
        /// 获取或设置服务供应商
        /// </summary>
        public SocialClient Client { get; set; }

        /// <summary>
        /// 授权成功
        /// </summary>
        public event AuthorizeCompletedEventHandler AuthorizeCompleted;
        public delegate void AuthorizeCompletedEventHandler(AsyncEventArgs e);

        /// <summary>
        /// 构造函数
        /// </summary>
        public AuthorizeControl()
        { 
            InitializeComponent();
        }

        /// <summary>
        /// 请求授权界面
        /// </summary>
        public void BeginRequest()
        {
            // Client must be set before this call.
            Uri uri = new Uri(Client.GetRequestAuthorizeUrl());
            // Subscribing before navigating ensures the handler is attached before any redirect
            // can be processed. An earlier call's handler is removed first, so it is attached once.
            Client.GetAuthorizeInfoCompleted -= new SocialClient.GetAuthorizeInfoCompletedEventHandler(Client_GetAuthorizeInfoCompleted);
            Client.GetAuthorizeInfoCompleted += new SocialClient.GetAuthorizeInfoCompletedEventHandler(Client_GetAuthorizeInfoCompleted);
            WebBrowser.Navigate(uri);
        }

        /// <summary>
        /// 浏览器导航事件处理程序
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void WebBrowser_Navigating(object sender, NavigatingEventArgs e)
        {
            indicator.Visibility = Visibility.Visible;
            // AbsoluteUri keeps the query string, so the checks below can see the token or code
            // parameters.
            string uri = e.Uri.AbsoluteUri;
            if (!_responseHandled)
            {
                switch (Client.SocialType)
                {
                    // Social types not listed here never have their redirect processed.
                    default:
                        break;
                    case SocialType.Tencent:
                    case SocialType.Sina:
                    case SocialType.Renren:
                        // This only matches when code is the first query parameter, e.g.
                        // "...callback?code=abc" but not "...callback?state=x&code=abc".
                        if (uri.Contains("?code="))
                        {
                            Client.ProcessResponseDataOfAuthorize(uri);
                            _responseHandled = true;
                        }
                        break;
                    case SocialType.KaiXin:
                    case SocialType.SoHu:
                    case SocialType.NetEase:
                        // These providers return the token directly in the redirect URL, not a
                        // code.
                        if (uri.Contains("access_token="))
                        {
                            Client.ProcessResponseDataOfAuthorize(uri);
                            _responseHandled = true;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// 授权信息获取完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Client_GetAuthorizeInfoCompleted(object sender, AsyncEventArgs e)
        {
            // On error nothing is saved and AuthorizeCompleted is not raised.
            if (e.Error == null)
            {
                AuthorizeInfo authorizeInfo = e.Result as AuthorizeInfo;
                //保存
                AuthorizeManager.Save(authorizeInfo, Client.SocialType);
                //执行授权完成事件
                AsyncEventArgs args = new AsyncEventArgs();
                args.Result = authorizeInfo;
                // Skipped when no handler is attached.
                if (AuthorizeCompleted != null)
                    AuthorizeCompleted(args);
            }
        }

        private void WebBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // Runs after each page load, including redirects, so the indicator hides whenever
            // loading stops.
            indicator.Visibility = Visibility.Collapsed;
        }
    }
}
