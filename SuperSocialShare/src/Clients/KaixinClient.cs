/*
 * Connects to Kaixin through the OAuth 2 implicit grant. GetRequestAuthorizeUrl builds the login
 * address, and ProcessResponseDataOfAuthorize reads the token from the redirect, saves it and asks
 * for the user's profile. Shares post the stored token along with the text. Every reply goes
 * through requester_RequestCompleted, where the tag passed to BeginRequest (0 for the profile, 1
 * for shares) picks GetAuthorizeInfoCompleted or ShareCompleted. Share calls send nothing, and
 * raise no event, when no Kaixin token is saved.
 */
using System;
using System.Collections.Generic;

using SuperSocialShare.Error;
using SuperSocialShare.Authorize;

namespace SuperSocialShare.Clients
{
    public class KaixinClient : SocialClient
    {
        protected override string AuthorizeUrl
        {
            get
            {
                return "https://api.kaixin001.com/oauth2/authorize";
            }
        }

        protected override string GetAccessTokenUrl
        {
            // With response_type token the token arrives in the redirect itself, so there is no
            // code-for-token exchange address.
            get { throw new NotSupportedException(); }
        }

        protected override string UpdateStatusUrl
        {
            get { return "https://api.kaixin001.com/records/add.json"; }
        }

        protected override string UploadImageUrl
        {
            get { return "https://api.kaixin001.com/records/add.json"; }
        }

        protected override string GetUserInfoUrl
        {
            get { return "https://api.kaixin001.com/users/me.json"; }
        }

        protected override string RevokeAuthorizeUrl
        {
            get { throw new NotSupportedException(); }
        }

        public override SocialType SocialType
        {
            get { return SocialType.KaiXin; }
        }

        internal override string GetRequestAuthorizeUrl()
        {
            // These values go into the query string as given. CallbackUrl is the address whose
            // redirect data is later handed to ProcessResponseDataOfAuthorize.
            Dictionary<string, object> paramList = new Dictionary<string, object>
            {
                {"client_id",ClientId},
                {"scope","create_records"},
                {"response_type","token"},
                {"oauth_client",1},
                {"redirect_uri",CallbackUrl}
            };

            return Utility.BuildQueryString(AuthorizeUrl, paramList);
        }

        protected override void GetUserInfoAsync(AuthorizeInfo info)
        {
            var requester = new HttpWebRequester();
            requester.PostContentType = ContentType.APPLICATION_X_WWW_FORM_URLENCODED;
            requester.Parameters.Add(new RequestParameter("access_token", info.AccessToken));
            requester.RequestCompleted += new RequestCompletedEventHandler(requester_RequestCompleted);
            // Tag 0 routes this reply to the profile branch of requester_RequestCompleted.
            requester.BeginRequest(GetUserInfoUrl, 0, "POST");
        }

        public override void RevokeAuthorizeAysnc()
        {
            throw new NotSupportedException();
        }

        internal override void ProcessResponseDataOfAuthorize(string data)
        {
            KaixinAuthorizeInfo info = new KaixinAuthorizeInfo();
            // Each lookbehind takes the value after its key up to the next '&'. For
            // "access_token=abc&expires_in=3600&encodeuid=u1" this gives "abc", 3600 and "u1".
            info.AccessToken = Utility.GetRegexContent("(?<=access_token=)[^&]*", data);
            // Convert.ToInt32 throws FormatException if the extracted text is not a number.
            info.Expires = Convert.ToInt32(Utility.GetRegexContent("(?<=expires_in=)[^&]*", data));
            info.UserID = Utility.GetRegexContent("(?<=encodeuid=)[^&]*", data);

            // Saving must come first, because the profile reply handler reads this info back from
            // AuthorizeManager to attach UserInfo.
            Helper.AuthorizeManager.Save(info, SocialType);

            GetUserInfoAsync(info);
        }

        public override void ShareText(string text)
        {
            KaixinAuthorizeInfo info = Helper.AuthorizeManager.GetAuthorizeInfo(SocialType) as KaixinAuthorizeInfo;
            if (info != null)
            {
                var requester = new HttpWebRequester();
                requester.PostContentType = ContentType.MULTIPART_FORM_DATA;
                requester.Parameters.Add(new RequestParameter("content", text));
                requester.Parameters.Add(new RequestParameter("access_token", info.AccessToken));
                requester.RequestCompleted += new RequestCompletedEventHandler(requester_RequestCompleted);
                // Tag 1 makes the completion raise ShareCompleted. The text goes unencoded, as a
                // multipart field.
                requester.BeginRequest(UpdateStatusUrl, 1, "POST");
            }
        }

        public override void ShareTextWithImage(string text, byte[] imgdata)
        {
            KaixinAuthorizeInfo info = Helper.AuthorizeManager.GetAuthorizeInfo(SocialType) as KaixinAuthorizeInfo;
            if (info != null)
            {
                var requester = new HttpWebRequester();
                requester.PostContentType = ContentType.MULTIPART_FORM_DATA;
                requester.Parameters.Add(new RequestParameter("content", text));
                //如果传文件，设置参数名为pic
                requester.Parameters.Add(new RequestParameter("pic", imgdata));
                requester.Parameters.Add(new RequestParameter("access_token", info.AccessToken));
                requester.RequestCompleted += new RequestCompletedEventHandler(requester_RequestCompleted);
                // Text and image go to the same records address as ShareText, with the picture
                // added as the pic field.
                requester.BeginRequest(UploadImageUrl, 1, "POST");
            }
        }

        private void requester_RequestCompleted(RequestCompletedEventArgs e)
        {
            AsyncEventArgs args = new AsyncEventArgs();
            // ctx is the tag given to BeginRequest: 0 for the profile request, anything else for
            // shares.
            int ctx = Convert.ToInt32(e.UserData);

            if (e.Error == null)
            {
                // Every reply that arrived is also read as a KaixinError, and only a non-zero
                // ErrorCode counts as failure.
                KaixinError error = Helper.JsonConverter.GetObjectFromJsonString<KaixinError>(e.Result);
                if (error != null && error.ErrorCode != 0)
                {
                    args.Error = error;
                }

                if (ctx == 0)
                {
                    if (args.Error == null)
                    {
                        UserInfo userinfo = new UserInfo();
                        userinfo.Fill(e.Result, SocialType);

                        // Result is the info saved in ProcessResponseDataOfAuthorize, read back
                        // and given the profile.
                        KaixinAuthorizeInfo authorizeinfo = Helper.AuthorizeManager.GetAuthorizeInfo(SocialType) as KaixinAuthorizeInfo;
                        authorizeinfo.UserInfo = userinfo;

                        args.Result = authorizeinfo;
                    }

                    OnGetAuthorizeInfoCompleted(args);
                }
                else//ShareAsync
                {
                    OnShareCompleted(args);
                }
            }
            else
            {
                // A transport failure is wrapped in ErrorBase and sent to the event the tag
                // selects, with Result left null.
                args.Error = new ErrorBase(e.Error);

                if (ctx == 0)
                {
                    OnGetAuthorizeInfoCompleted(args);
                }
                else
                {
                    OnShareCompleted(args);
                }
            }
        }
    }
}
