/*
 * Drives one social service through OAuth2: it builds the authorize page URL, trades the returned
 * code for a token, fetches the profile, posts text or text with an image, and revokes access.
 * Every request goes out through its own HttpWebRequester with a state number, and
 * requester_RequestCompleted switches on that number to pick the event to raise. The authorize
 * flow is chained: the token reply (state 0) is saved to AuthorizeManager and then starts the
 * profile request (state 1), so OnGetAuthorizeInfoCompleted fires after the profile arrives.
 * Sharing and revoking read the saved token from AuthorizeManager and send nothing when none is
 * stored.
 */
using SuperSocialShare.Authorize;
using SuperSocialShare.Error;
using SuperSocialShare.Helper;
using System;
using System.Collections.Generic;
using System.Windows;

namespace SuperSocialShare.Clients
{
    public class SinaClient : SocialClient
    {
        protected override string AuthorizeUrl
        {
            get { return "https://open.weibo.cn/oauth2/authorize"; }
        }

        protected override string GetAccessTokenUrl
        {
            get { return "https://api.weibo.com/oauth2/access_token"; }
        }

        protected override string GetUserInfoUrl
        {
            get { return "https://api.weibo.com/2/users/show.json"; }
        }

        protected override string RevokeAuthorizeUrl
        {
            get { return "https://api.weibo.com/oauth2/revokeoauth2"; }
        }

        protected override string UpdateStatusUrl
        {
            get { return "https://api.weibo.com/2/statuses/update.json"; }

        }

        protected override string UploadImageUrl
        {
            get { return "https://upload.api.weibo.com/2/statuses/upload.json"; }

        }

        public override SocialType SocialType
        {
            get { return SocialType.Sina; }
        }

        /// <summary>
        /// Asks for a code grant (response_type=code) with the mobile page layout;
        /// ProcessResponseDataOfAuthorize later takes the code from the redirect to CallbackUrl.
        /// </summary>
        internal override string GetRequestAuthorizeUrl()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>()
                                            {
                                                {"client_id", base.ClientId},
                                                {"display","mobile"},
                                                {"response_type","code"},
                                                {"redirect_uri", base.CallbackUrl}
                                            };
            return Utility.BuildQueryString(this.AuthorizeUrl, dict);
        }

        /// <summary>
        /// Sends the code exchange with every field in the query string of a POST, under state 0,
        /// so the reply takes the same path in requester_RequestCompleted as the exchange started
        /// by ProcessResponseDataOfAuthorize.
        /// </summary>
        protected override void GetAccessTokenAsync(string code)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>()
                                                {
                                                {"client_id", base.ClientId},
                                                {"client_secret",base.ClientSecret},
                                                {"grant_type", "authorization_code"},
                                                {"code", code},
                                                {"redirect_uri", base.CallbackUrl}
                                                };
            string url = Utility.BuildQueryString(this.GetAccessTokenUrl, dict);
            HttpWebRequester requester = new HttpWebRequester();
            requester.RequestCompleted += new RequestCompletedEventHandler(requester_RequestCompleted);
            requester.BeginRequest(url, 0, HttpMethod.POST);
        }

        /// <summary>
        /// Asks for the profile of info.UserID under state 1; the handler attaches the profile to
        /// the AuthorizeInfo held in AuthorizeManager, not to the info passed here, so that info
        /// must already be saved.
        /// </summary>
        protected override void GetUserInfoAsync(AuthorizeInfo info)
        {
            HttpWebRequester requester = new HttpWebRequester();
            requester.Parameters.Add(new RequestParameter("access_token", info.AccessToken));
            requester.Parameters.Add(new RequestParameter("uid", info.UserID));
            requester.RequestCompleted += new RequestCompletedEventHandler(requester_RequestCompleted);
            requester.BeginRequest(this.GetUserInfoUrl, 1, HttpMethod.GET);
        }

        /// <summary>
        /// Sends the stored token to the revoke endpoint under state 3; without a stored
        /// SinaAuthorizeInfo no request is made and OnRevokeAuthorizeCompleted is not raised.
        /// </summary>
        public override void RevokeAuthorizeAysnc()
        {
            SinaAuthorizeInfo info = AuthorizeManager.GetAuthorizeInfo(this.SocialType) as SinaAuthorizeInfo;
            if (info != null)
            {
                HttpWebRequester requester = new HttpWebRequester();
                requester.Parameters.Add(new RequestParameter("access_token", info.AccessToken));
                requester.RequestCompleted += new RequestCompletedEventHandler(requester_RequestCompleted);
                requester.BeginRequest(this.RevokeAuthorizeUrl, 3, HttpMethod.GET);
            }
        }

        /// <summary>
        /// data is the redirect text; the regex takes the text after code= up to the next &amp; or
        /// the end, e.g. callback?code=ab12&amp;state=x gives ab12. Here the exchange is sent as
        /// request parameters rather than a query string, again under state 0.
        /// </summary>
        internal override void ProcessResponseDataOfAuthorize(string data)
        {
            string codeStr = Utility.GetRegexContent(@"(?<=code=)[^&]*", data);
            HttpWebRequester requester = new HttpWebRequester();
            requester.Parameters.Add(new RequestParameter("client_id", ClientId));
            requester.Parameters.Add(new RequestParameter("client_secret", ClientSecret));
            requester.Parameters.Add(new RequestParameter("grant_type", "authorization_code"));
            requester.Parameters.Add(new RequestParameter("code", codeStr));
            requester.Parameters.Add(new RequestParameter("redirect_uri", base.CallbackUrl));
            requester.RequestCompleted += new RequestCompletedEventHandler(requester_RequestCompleted);
            requester.BeginRequest(this.GetAccessTokenUrl, 0, HttpMethod.POST);
        }

        /// <summary>
        /// Posts the URL-encoded text as status in a form-encoded body under state 2, which the
        /// handler reports through OnShareCompleted; with no stored SinaAuthorizeInfo nothing is
        /// sent and no event is raised.
        /// </summary>
        public override void ShareText(string text)
        {
            SinaAuthorizeInfo info = AuthorizeManager.GetAuthorizeInfo(this.SocialType) as SinaAuthorizeInfo;
            if (info != null)
            {
                HttpWebRequester requester = new HttpWebRequester();
                requester.PostContentType = ContentType.APPLICATION_X_WWW_FORM_URLENCODED;
                requester.Parameters.Add(new RequestParameter("access_token", info.AccessToken));
                requester.Parameters.Add(new RequestParameter("status", System.Net.WebUtility.UrlEncode(text)));
                requester.RequestCompleted += new RequestCompletedEventHandler(requester_RequestCompleted);
                requester.BeginRequest(this.UpdateStatusUrl, 2, HttpMethod.POST);
            }

        }

        /// <summary>
        /// Works like ShareText but sends multipart form data to the upload endpoint with the image
        /// bytes as pic; it uses state 2 too, so both kinds of share end in OnShareCompleted.
        /// </summary>
        public override void ShareTextWithImage(string text, byte[] imgdata)
        {
            SinaAuthorizeInfo info = AuthorizeManager.GetAuthorizeInfo(this.SocialType) as SinaAuthorizeInfo;
            if (info != null)
            {
                HttpWebRequester requester = new HttpWebRequester();
                requester.PostContentType = ContentType.MULTIPART_FORM_DATA;
                requester.Parameters.Add(new RequestParameter("access_token", info.AccessToken));
                requester.Parameters.Add(new RequestParameter("status", System.Net.WebUtility.UrlEncode(text)));
                requester.Parameters.Add(new RequestParameter("pic", imgdata));
                requester.RequestCompleted += new RequestCompletedEventHandler(requester_RequestCompleted);
                requester.BeginRequest(this.UploadImageUrl, 2, HttpMethod.POST);
            }
        }


        /// <summary>
        /// Routes each reply by the state number in e.UserData: 0 token exchange, 1 profile, 2
        /// share, 3 revoke; other numbers are dropped. A transport failure, shown by e.Error, goes
        /// to the second switch, where the exception is wrapped in an ErrorBase.
        /// </summary>
        private void requester_RequestCompleted(RequestCompletedEventArgs e)
        {
            AsyncEventArgs asyncEventArgs = new AsyncEventArgs();
            // A null UserData converts to 0 and is handled as a token reply.
            int state = Convert.ToInt32(e.UserData);
            if (e.Error == null)
            {
                // Any reply that arrives is first read as SinaError; only a nonzero ErrorCode
                // marks it as a service error, and a payload with no nonzero error_code, or a null
                // read, passes as success.
                SinaError error = JsonConverter.GetObjectFromJsonString(e.Result, typeof(SinaError)) as SinaError;
                if (error != null && error.ErrorCode != 0)
                {
                    asyncEventArgs.Error = error;
                }
                switch (state)
                {
                    // On a service error the authorize flow ends here; on success the token is
                    // saved before the profile request because state 1 reads the info back from
                    // AuthorizeManager.
                    case 0:
                        {
                            if (asyncEventArgs.Error != null)
                            {
                                this.OnGetAuthorizeInfoCompleted(asyncEventArgs);
                            }
                            else
                            {
                                SinaAuthorizeInfo info = JsonConverter.GetObjectFromJsonString(e.Result, typeof(SinaAuthorizeInfo)) as SinaAuthorizeInfo;
                                if (info != null)
                                {
                                    asyncEventArgs.Result = info;
                                    AuthorizeManager.Save(info, this.SocialType);
                                    this.GetUserInfoAsync(info);
                                }
                            }
                        }
                        break;
                    // The profile JSON fills a new UserInfo that is attached to the saved
                    // SinaAuthorizeInfo, and that info becomes the event's Result. With a service
                    // error the event still fires, carrying only Error.
                    case 1:
                        {
                            if (asyncEventArgs.Error == null)
                            {
                                UserInfo userInfo = new UserInfo();
                                userInfo.Fill(e.Result, this.SocialType);
                                SinaAuthorizeInfo info = AuthorizeManager.GetAuthorizeInfo(this.SocialType) as SinaAuthorizeInfo;
                                info.UserInfo = userInfo;
                                asyncEventArgs.Result = info;
                            }
                            this.OnGetAuthorizeInfoCompleted(asyncEventArgs);
                        }
                        break;
                    // Both share methods land here; Result stays null and Error is set only when
                    // the service reported one.
                    case 2:
                        {
                            this.OnShareCompleted(asyncEventArgs);
                        }
                        break;
                    case 3:
                        {
                            // The revoke reply is read as its own result type; one that can't be
                            // read is unsuccessful. Stored authorization is deleted only when the
                            // service reports success.
                            SinaRevokeAuthorizeResult result = JsonConverter.GetObjectFromJsonString(e.Result, typeof(SinaRevokeAuthorizeResult)) as SinaRevokeAuthorizeResult ?? new SinaRevokeAuthorizeResult();
                            if (result.IsSuccess)
                            {
                                AuthorizeManager.DeleteAuthorizeInfo(this.SocialType);
                            }
                            this.OnRevokeAuthorizeCompleted(result);
                            break;
                        }
                    default:
                        break;
                }
            }
            else
            {
                // The exception's HResult and Message become the error code and text.
                asyncEventArgs.Error = new ErrorBase(e.Error);
                switch (state)
                {
                    // A failure at either step of the authorize flow ends it with
                    // OnGetAuthorizeInfoCompleted, and no profile request follows.
                    case 0:
                    case 1:
                        {
                            this.OnGetAuthorizeInfoCompleted(asyncEventArgs);
                        } break;
                    case 2:
                        {
                            this.OnShareCompleted(asyncEventArgs);
                        }
                        break;
                    // A failed revoke keeps the stored authorization and reports IsSuccess false.
                    case 3:
                        {
                            SinaRevokeAuthorizeResult result = new SinaRevokeAuthorizeResult();
                            result.IsSuccess = false;
                            this.OnRevokeAuthorizeCompleted(result);
                            break;
                        }
                    default:
                        break;
                }

            }
        }
    }

}
