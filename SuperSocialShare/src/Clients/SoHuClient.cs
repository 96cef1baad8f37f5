/*
 * Connects to one social service through OAuth2 with the implicit grant: the token is read
 * straight from the authorize redirect, saved, and then used to fetch the profile. Requests carry
 * the token in an Authorization header as OAuth2 followed by the token, not as a parameter.
 * Replies come back to requester_RequestCompleted, where state 0 is the profile request and any
 * other state a share.
 */
using SuperSocialShare.Authorize;
using SuperSocialShare.Error;
using SuperSocialShare.Helper;
using System;

namespace SuperSocialShare.Clients
{
    public class SoHuClient : SocialClient
    {
        protected override string AuthorizeUrl
        {
            get { return "https://api.t.sohu.com/oauth2/authorize"; }
        }

        protected override string GetAccessTokenUrl
        {
            get { throw new NotImplementedException(); }
        }

        protected override string GetUserInfoUrl
        {
            get { return "https://api.t.sohu.com/account/verify_credentials.json"; }
        }


        protected override string UpdateStatusUrl
        {
            get { return "https://api.t.sohu.com/statuses/update.json"; }
        }

        protected override string UploadImageUrl
        {
            get { return "https://api.t.sohu.com/statuses/upload.json"; }
        }

        protected override string RevokeAuthorizeUrl
        {
            get { throw new NotImplementedException(); }
        }

        public override SocialType SocialType
        {
            get { return SocialType.SoHu; }
        }


        /// <summary>
        /// Asks for response_type=token with the basic scope, so the redirect carries access_token
        /// and expires_in for ProcessResponseDataOfAuthorize to read and no code exchange follows.
        /// </summary>
        internal override string GetRequestAuthorizeUrl()
        {
            var dict = new System.Collections.Generic.Dictionary<string, object>() 
                {
                    {"client_id", base.ClientId},
                    {"display","mobile"},
                    {"response_type","token"},
                    {"scope","basic"},
                    {"redirect_uri", base.CallbackUrl}
                };
            return Utility.BuildQueryString(this.AuthorizeUrl, dict);
        }
        /// <summary>
        /// Sends state 0, so the reply completes the authorize flow; the handler takes the
        /// AuthorizeInfo from AuthorizeManager rather than this info.
        /// </summary>
        protected override void GetUserInfoAsync(AuthorizeInfo info)
        {
            var req = new HttpWebRequester();
            req.Authorization = "OAuth2 " + info.AccessToken;
            req.RequestCompleted += new RequestCompletedEventHandler(requester_RequestCompleted);
            req.BeginRequest(this.GetUserInfoUrl, 0, HttpMethod.GET);
        }

        public override void RevokeAuthorizeAysnc()
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Posts the URL-encoded text as status in a form-encoded body under state 1; nothing is
        /// sent when no SoHuAuthorizeInfo is stored.
        /// </summary>
        public override void ShareText(string text)
        {
            SoHuAuthorizeInfo info = AuthorizeManager.GetAuthorizeInfo(this.SocialType) as SoHuAuthorizeInfo;
            if (info != null)
            {
                var req = new HttpWebRequester();
                req.PostContentType = ContentType.APPLICATION_X_WWW_FORM_URLENCODED;
                req.Parameters.Add(new RequestParameter("status", System.Net.WebUtility.UrlEncode(text)));
                req.Authorization = "OAuth2 " + info.AccessToken;
                req.RequestCompleted += new RequestCompletedEventHandler(requester_RequestCompleted);
                req.BeginRequest(this.UpdateStatusUrl, 1, HttpMethod.POST);
            }

        }

        /// <summary>
        /// Sends the text and the image bytes as multipart form data to the upload endpoint, also
        /// under state 1, so both shares end in OnShareCompleted.
        /// </summary>
        public override void ShareTextWithImage(string text, byte[] imgdata)
        {
            SoHuAuthorizeInfo info = AuthorizeManager.GetAuthorizeInfo(this.SocialType) as SoHuAuthorizeInfo;
            if (info != null)
            {
                var req = new HttpWebRequester();
                req.PostContentType = ContentType.MULTIPART_FORM_DATA;
                req.Parameters.Add(new RequestParameter("status", System.Net.WebUtility.UrlEncode(text)));
                req.Parameters.Add(new RequestParameter("pic", imgdata));
                req.Authorization = "OAuth2 " + info.AccessToken;
                req.RequestCompleted += new RequestCompletedEventHandler(requester_RequestCompleted);
                req.BeginRequest(this.UploadImageUrl, 1, HttpMethod.POST);
            }
        }

        /// <summary>
        /// Reads the token and lifetime from the redirect. If expires_in is missing, Convert.ToInt32
        /// gets null and gives 0. The info is saved before the profile request because the handler
        /// reads it from the store.
        /// </summary>
        internal override void ProcessResponseDataOfAuthorize(string data)
        {
            SoHuAuthorizeInfo info = new SoHuAuthorizeInfo();
            info.AccessToken = Utility.GetRegexContent("(?<=access_token=)[^&]*", data);
            info.Expires = Convert.ToInt32(Utility.GetRegexContent("(?<=expires_in=)[^&]*", data));
            AuthorizeManager.Save(info, this.SocialType);
            this.GetUserInfoAsync(info);
        }



        /// <summary>
        /// Replies that arrive are checked as SoHuError, whose ErrorCode reads the code field; only
        /// a nonzero code counts as a service error, and a null read counts as success.
        /// </summary>
        private void requester_RequestCompleted(RequestCompletedEventArgs e)
        {
            AsyncEventArgs asyncEventArgs = new AsyncEventArgs();
            // A null UserData converts to 0 and is read as a profile reply.
            int state = Convert.ToInt32(e.UserData);
            if (e.Error == null)
            {
                SoHuError error = JsonConverter.GetObjectFromJsonString<SoHuError>(e.Result);
                if (error != null && error.ErrorCode != 0)
                {
                    asyncEventArgs.Error = error;
                }
                switch (state)
                {
                    // On success the profile JSON fills a UserInfo attached to the stored info,
                    // which becomes Result; if no info is stored, Result stays null.
                    // OnGetAuthorizeInfoCompleted fires either way, carrying Error when the
                    // service reported one.
                    case 0:
                        {
                            if (asyncEventArgs.Error == null)
                            {
                                SoHuAuthorizeInfo info = AuthorizeManager.GetAuthorizeInfo(this.SocialType) as SoHuAuthorizeInfo;
                                if (info != null)
                                {
                                    UserInfo userInfo = new UserInfo();
                                    userInfo.Fill(e.Result, SocialType);
                                    info.UserInfo = userInfo;
                                    asyncEventArgs.Result = info;
                                }
                            }
                            this.OnGetAuthorizeInfoCompleted(asyncEventArgs);
                        }
                        break;
                    default:
                        {
                            this.OnShareCompleted(asyncEventArgs);
                        }
                        break;
                }
            }
            else
            {
                // Transport failures carry the exception's HResult and Message; state 0 ends the
                // authorize flow and every other state is reported as a failed share.
                asyncEventArgs.Error = new ErrorBase(e.Error);
                switch (state)
                {
                    case 0:
                        {
                            this.OnGetAuthorizeInfoCompleted(asyncEventArgs);
                        } break;
                    default:
                        {
                            this.OnShareCompleted(asyncEventArgs);
                        }
                        break;
                }

            }
        }
    }
}
