/*
 * Runs an OAuth-style sign-in inside an embedded browser and reports the result. BeginRequest
 * loads the client's authorize page. WebBrowser_Navigating watches each URL the browser is about
 * to visit and, on the first one that carries the provider's reply, builds or requests the
 * authorize info. Client_GetAuthorizeInfoCompleted then fetches the user's profile, saves the
 * combined info through AuthorizeManager and raises AuthorizeCompleted. Client must be set before
 * BeginRequest, and the _tag flag limits a control to handling one reply.
 */
using System;

using System.Text.RegularExpressions;

using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using SuperSocialShare.Authorize;

using SuperSocialShare.Clients;
using SuperSocialShare.Helper;

namespace SuperSocialShare.Controls
{
    public partial class AuthorizeControl : UserControl
    {
        /// <summary>
        /// Handlers receive only the event args, with no sender. Result holds the saved
        /// AuthorizeInfo on success, and Error is set on failure.
        /// </summary>
        public delegate void AuthorizeCompletedEventHandler(AsyncEventArgs e);

        /// <summary>
        /// The backing delegate is kept explicitly so the control can invoke it directly. It is
        /// null while nobody subscribes, which is why every call is preceded by a null check.
        /// </summary>
        private AuthorizeCompletedEventHandler m_authorizeCompleted;
        public event AuthorizeCompletedEventHandler AuthorizeCompleted
        {
            add
            {
                m_authorizeCompleted = (AuthorizeCompletedEventHandler)Delegate.Combine(m_authorizeCompleted, value);
            }
            remove
            {
                m_authorizeCompleted = (AuthorizeCompletedEventHandler)Delegate.Remove(m_authorizeCompleted, value);
            }
        }

        /// <summary>
        /// Set once a provider reply has been handled and never reset, so every later navigation is
        /// ignored.
        /// </summary>
        private bool _tag = false;
        public AuthorizeControl()
        {
            InitializeComponent();
        }
        private SocialClient m_client;
        public SocialClient Client { get { return m_client; } set { m_client = value; } }
        /// <summary>
        /// Throws if Client is null, because the authorize URL comes from it. The reply is picked
        /// up later in WebBrowser_Navigating, not here.
        /// </summary>
        public void BeginRequest()
        {
            Uri eventUri = new Uri(Client.GetRequestAuthorizeUrl());
            WebBrowser.Navigate(eventUri);
        }

        /// <summary>
        /// 当地址栏发生变化请求时，获取浏览器里的地址 
        /// 获取微博请求码
        /// 获取AccessToken异步方法
        /// 获取微博授权的回执url
        /// 1） Your App's Callback URL with the signed_request: http://YourCallbackURL#signed_request=SIGNED_REQUEST
        //2） Your App's Callback URL with Access Token and Expiration Time: http://YourCallbackURL#access_token=ACCESS_TOKEN&expires_in=EXPIRES_IN&code=CODE
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WebBrowser_Navigating(object sender, NavigatingEventArgs e)
        {
            // Navigating fires before the page loads, so the reply is read from the redirect
            // address itself, fragment included.
            string text = e.Uri.AbsoluteUri;

            if (!_tag)
            {
                switch (Client.SocialType)
                {
                    case SocialType.Sina:
                        // Sina returns a code rather than a token, so the token comes from the
                        // asynchronous exchange and reaches Client_GetAuthorizeInfoCompleted
                        // through the client's event.
                        if (text.Contains("code="))
                        {
                            // Takes the text after code= up to the next ampersand; for example,
                            // ...?code=ab12&state=x gives ab12.
                            string myPattern1 = @"(?<=code=)[^&]*";
                            Regex myRegex = new Regex(myPattern1, RegexOptions.IgnoreCase);
                            Match myMatch;
                            myMatch = myRegex.Match(text);
                            if (myMatch.Success)
                            {
                                Client.GetAuthorizeInfoCompleted += new SocialClient.GetAuthorizeInfoCompletedEventHandler(Client_GetAuthorizeInfoCompleted);
                                Client.GetAccessTokenAsync(myMatch.Value);
                            }
                            // Set even when the regex finds nothing, so a code URL without a value
                            // ends the flow and raises no event.
                            _tag = true;
                        }
                        break;
                    case SocialType.KaiXin:
                        // KaiXin and Tencent put the token in the URL fragment, so the info is
                        // built here and passed straight to the completion handler with a null
                        // sender.
                        if (text.Contains("#access_token="))
                        {
                            KaixinAuthorizeInfo kaixinAuthorizeInfo = new KaixinAuthorizeInfo();
                            string myPattern1 = @"(?<=access_token=)[^&]*";
                            Regex myRegex = new Regex(myPattern1, RegexOptions.IgnoreCase);
                            Match myMatch;
                            myMatch = myRegex.Match(text);
                            // Each field is set only if its key is present; a missing key leaves
                            // that field at its default.
                            if (myMatch.Success)
                                kaixinAuthorizeInfo.AccessToken = myMatch.Value;

                            string myPattern2 = @"(?<=expires_in=)[^&]*";
                            myRegex = new Regex(myPattern2, RegexOptions.IgnoreCase);
                            myMatch = myRegex.Match(text);
                            if (myMatch.Success)
                                kaixinAuthorizeInfo.Expires = Convert.ToInt32(myMatch.Value);

                            string myPattern3 = @"(?<=encodeuid=)[^&]*";
                            myRegex = new Regex(myPattern3, RegexOptions.IgnoreCase);
                            myMatch = myRegex.Match(text);
                            if (myMatch.Success)
                                kaixinAuthorizeInfo.UserID = myMatch.Value;
                            AsyncEventArgs eventArgs = new AsyncEventArgs()
                            {
                                Result = kaixinAuthorizeInfo
                            };
                            Client_GetAuthorizeInfoCompleted(null, eventArgs);
                            _tag = true;
                        }
                        break;
                    case SocialType.Tencent:
                        if (text.Contains("#access_token="))
                        {
                            TencentAuthorizeInfo authorizeInfo = new TencentAuthorizeInfo();
                            // One pattern with four alternatives. The matches come back in the
                            // order the keys appear in the URL, not in the order of the pattern.
                            string myPattern1 = @"(?<=access_token=)[^&]*|(?<=expires_in=)[^&]*|(?<=openid=)[^&]*|(?<=openkey=)[^&]*";
                            Regex myRegex = new Regex(myPattern1, RegexOptions.IgnoreCase);
                            MatchCollection matchs = myRegex.Matches(text);
                            // Fields are assigned by position, so this relies on the URL listing
                            // access_token, expires_in, openid and openkey in that order. With any
                            // other count, the info is passed on without these four fields being
                            // set here.
                            if (matchs.Count == 4)
                            {
                                authorizeInfo.AccessToken = matchs[0].Value;
                                authorizeInfo.Expires = Convert.ToInt32(matchs[1].Value);
                                authorizeInfo.OpenID = matchs[2].Value;
                                authorizeInfo.OpenKey = matchs[3].Value;
                            }
                            AsyncEventArgs eventArgs = new AsyncEventArgs()
                            {
                                Result = authorizeInfo
                            };
                            Client_GetAuthorizeInfoCompleted(null, eventArgs);
                            _tag = true;
                        }
                        break;
                    default:
                        break;
                }
            }
        }
        void Client_GetAuthorizeInfoCompleted(object sender, AsyncEventArgs e)
        {
            // An error from the token step is forwarded unchanged, and no profile request is made.
            if (e.Error == null)
            {
                AuthorizeInfo authorizeInfo = e.Result as AuthorizeInfo;
                // The caller's event carries the stored info when both the token and the profile
                // steps succeed, else the failing step's error. The handler removes itself.
                SocialClient.GetUserInfoCompletedEventHandler handler = null;
                handler = (a, b) =>
                {
                    Client.GetUserInfoCompleted -= handler;
                    if (b.Error == null)
                    {
                        authorizeInfo.UserInfo = b.Result as UserInfo;
                        AuthorizeManager.Save(authorizeInfo, Client.SocialType);
                        // The original args are reused and now hold the info object with its
                        // UserInfo filled in.
                        e.Result = authorizeInfo;
                        if (m_authorizeCompleted != null)
                        {
                            m_authorizeCompleted(e);
                        }
                    }
                    else if (m_authorizeCompleted != null)
                    {
                        m_authorizeCompleted(b);
                    }
                };
                Client.GetUserInfoCompleted += handler;
                Client.GetUserInfoAsync(authorizeInfo);
            }
            else if (m_authorizeCompleted != null)
            {
                m_authorizeCompleted(e);
            }
        }

    }
}
