/*
 * Connects to Renren through the OAuth 2 authorization-code grant. The authorize URL asks for a
 * code, and ProcessResponseDataOfAuthorize pulls that code from the redirect and trades it, with
 * ClientSecret, for a token at the token address. The token reply is handled in
 * requester_RequestCompleted under tag 0 and becomes a RenrenAuthorizeInfo whose UserInfo is
 * filled from that same reply, so no separate profile request is made. Shares read a
 * RenrenAuthorizeInfo from AuthorizeManager and send nothing when none is stored. Their replies
 * carry tag 1 and raise ShareCompleted.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using SuperSocialShare.Error;
using SuperSocialShare.Authorize;

namespace SuperSocialShare.Clients
{
    public class RenrenClient : SocialClient
    {
        protected override string AuthorizeUrl
        {
            get
            {
                return "https://graph.renren.com/oauth/authorize";
            }
        }

        protected override string GetAccessTokenUrl
        {
            get { return "https://graph.renren.com/oauth/token"; }
        }

        protected override string GetUserInfoUrl
        {
            // Profile data comes from the token reply, so there is no profile address.
            get { throw new NotSupportedException(); }
        }

        protected override string UpdateStatusUrl
        {
            get { return "https://api.renren.com/v2/status/put"; }
        }

        protected override string UploadImageUrl
        {
            get { return "https://api.renren.com/v2/photo/upload"; }
        }

        protected override string RevokeAuthorizeUrl
        {
            get { throw new NotSupportedException(); }
        }

        public override SocialType SocialType
        {
            get { return SocialType.Renren; }
        }

        /// <summary>
        /// Sends the same exchange request that ProcessResponseDataOfAuthorize builds inline. Tag 0
        /// sends the reply to the token branch of requester_RequestCompleted.
        /// </summary>
        protected override void GetAccessTokenAsync(string code)
        {
            var requester = new HttpWebRequester();
            requester.Parameters.Add(new RequestParameter("client_id", ClientId));
            requester.Parameters.Add(new RequestParameter("client_secret", ClientSecret));
            requester.Parameters.Add(new RequestParameter("grant_type", "authorization_code"));
            requester.Parameters.Add(new RequestParameter("code", code));
            requester.Parameters.Add(new RequestParameter("redirect_uri", CallbackUrl));
            requester.RequestCompleted += new RequestCompletedEventHandler(requester_RequestCompleted);
            requester.BeginRequest(GetAccessTokenUrl, 0, "POST");
        }

        protected override void GetUserInfoAsync(AuthorizeInfo info)
        {
            throw new NotSupportedException();
        }

        internal override string GetRequestAuthorizeUrl()
        {
            Dictionary<string, object> paramList = new Dictionary<string, object>
            {
                {"client_id",ClientId},
                {"scope","publish_share status_update photo_upload"},
                {"display","touch"},
                {"response_type","code"},
                {"redirect_uri",CallbackUrl}
            };

            return Utility.BuildQueryString(AuthorizeUrl, paramList);
        }

        internal override void ProcessResponseDataOfAuthorize(string data)
        {
            string code = string.Empty;
            // The case-insensitive lookbehind takes the value after code= up to the next '&', so
            // "?code=xyz&state=1" gives "xyz". With no match, code stays empty and the exchange is
            // still sent.
            string pattern = "(?<=code=)[^&]*";
            var regex = new Regex(pattern, RegexOptions.IgnoreCase);
            var match = regex.Match(data);
            if (match.Success)
            {
                code = match.Value;
            }

            var requester = new HttpWebRequester();
            requester.Parameters.Add(new RequestParameter("client_id", ClientId));
            // The exchange sends ClientSecret and the same CallbackUrl that went into the
            // authorize URL.
            requester.Parameters.Add(new RequestParameter("client_secret", ClientSecret));
            requester.Parameters.Add(new RequestParameter("grant_type", "authorization_code"));
            requester.Parameters.Add(new RequestParameter("code", code));
            requester.Parameters.Add(new RequestParameter("redirect_uri", CallbackUrl));
            requester.RequestCompleted += new RequestCompletedEventHandler(requester_RequestCompleted);
            requester.BeginRequest(GetAccessTokenUrl, 0, "POST");
        }

        public override void RevokeAuthorizeAysnc()
        {
            throw new NotSupportedException();
        }

        public override void ShareText(string text)
        {
            RenrenAuthorizeInfo info = Helper.AuthorizeManager.GetAuthorizeInfo(SocialType) as RenrenAuthorizeInfo;
            if (info != null)
            {
                var requester = new HttpWebRequester();
                requester.PostContentType = ContentType.APPLICATION_X_WWW_FORM_URLENCODED;
                requester.Parameters.Add(new RequestParameter("access_token", info.AccessToken));
                // The content is URL-encoded before it is added to the form.
                requester.Parameters.Add(new RequestParameter("content", System.Net.WebUtility.UrlEncode(text)));
                requester.RequestCompleted += new RequestCompletedEventHandler(requester_RequestCompleted);
                requester.BeginRequest(UpdateStatusUrl, 1, "POST");
            }
        }

        public override void ShareTextWithImage(string text, byte[] imgdata)
        {
            RenrenAuthorizeInfo info = Helper.AuthorizeManager.GetAuthorizeInfo(SocialType) as RenrenAuthorizeInfo;
            if (info != null)
            {
                var requester = new HttpWebRequester();
                requester.PostContentType = ContentType.MULTIPART_FORM_DATA;
                requester.Parameters.Add(new RequestParameter("access_token", info.AccessToken));
                // albumId 0 and the text as description are sent as given. The photo goes in the
                // file field of a single multipart request.
                requester.Parameters.Add(new RequestParameter("albumId", 0));
                requester.Parameters.Add(new RequestParameter("description",text));
                requester.Parameters.Add(new RequestParameter("file", imgdata));
                requester.RequestCompleted += new RequestCompletedEventHandler(requester_RequestCompleted);
                requester.BeginRequest(UploadImageUrl, 1, "POST");
            }
        }

        private void requester_RequestCompleted(RequestCompletedEventArgs e)
        {
            AsyncEventArgs args = new AsyncEventArgs();
            int ctx = Convert.ToInt32(e.UserData);

            if (e.Error == null)
            {
                // Every reply, token or share, is first read as RenrenError, and only a non-zero
                // ErrorCode sets args.Error.
                RenrenError error = Helper.JsonConverter.GetObjectFromJsonString<RenrenError>(e.Result);
                if (error != null && error.ErrorCode != 0)
                {
                    args.Error = error;
                }

                if (ctx == 0)
                {
                    // A reply without access_token leaves Result null and is reported as an error,
                    // with or without an error code.
                    RenrenAuthorizeInfo info = Helper.JsonConverter.GetObjectFromJsonString<RenrenAuthorizeInfo>(e.Result);
                    if (info != null && !string.IsNullOrEmpty(info.AccessToken))
                    {
                        // UserInfo is filled from the token reply itself. This handler does not
                        // save the info through AuthorizeManager; listeners get it only as
                        // args.Result.
                        UserInfo userinfo = new UserInfo();
                        userinfo.Fill(e.Result, SocialType);
                        info.UserInfo = userinfo;
                        args.Result = info;
                    }
                    else if (args.Error == null)
                    {
                        // Here error is either null or a parsed RenrenError with ErrorCode 0, and
                        // either way Error becomes non-null.
                        args.Error = error ?? new RenrenError();
                    }

                    OnGetAuthorizeInfoCompleted(args);
                }
                else
                {
                    OnShareCompleted(args);
                }
            }
            else
            {
                // Transport failures become ErrorBase and follow the same tag routing, with Result
                // null.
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
