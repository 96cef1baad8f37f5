/*
 * Connects to NetEase through the OAuth 2 implicit grant, like KaixinClient. The redirect string
 * yields the token, which is saved before the user profile is fetched with GET. Text shares post a
 * URL-encoded status. Image shares take two requests: an upload whose own handler extracts the
 * image address, then a ShareText call with that address appended. Profile and text-share replies
 * meet in requester_RequestCompleted, where tag 0 raises GetAuthorizeInfoCompleted and tag 1
 * raises ShareCompleted. Nothing is sent, and no event is raised, when no NetEase token is saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SuperSocialShare.Error;
using SuperSocialShare.Authorize;

namespace SuperSocialShare.Clients
{
    public class NetEaseClient : SocialClient
    {
        protected override string AuthorizeUrl
        {
            get
            {
                return "https://api.t.163.com/oauth2/authorize";
            }
        }

        protected override string GetAccessTokenUrl
        {
            get { throw new NotSupportedException(); }
        }

        protected override string GetUserInfoUrl
        {
            get { return "https://api.t.163.com/users/show.json"; }
        }

        protected override string UpdateStatusUrl
        {
            get { return "https://api.t.163.com/statuses/update.json"; }
        }

        protected override string UploadImageUrl
        {
            get { return "https://api.t.163.com/statuses/upload.json"; }
        }

        protected override string RevokeAuthorizeUrl
        {
            get { throw new NotSupportedException(); }
        }

        public override SocialType SocialType
        {
            get { return SocialType.NetEase; }
        }

        internal override string GetRequestAuthorizeUrl()
        {
            // response_type token puts the token straight into the redirect, which is why
            // GetAccessTokenUrl throws.
            Dictionary<string, object> paramList = new Dictionary<string, object>
            {
                {"client_id",ClientId},
                {"display","mobile"},
                {"response_type","token"},
                {"redirect_uri",CallbackUrl}
            };

            return Utility.BuildQueryString(AuthorizeUrl, paramList);
        }

        protected override void GetUserInfoAsync(AuthorizeInfo info)
        {
            var requester = new HttpWebRequester();
            requester.Parameters.Add(new RequestParameter("access_token", info.AccessToken));
            requester.RequestCompleted += new RequestCompletedEventHandler(requester_RequestCompleted);
            // Tag 0 routes the profile reply to the authorize branch of
            // requester_RequestCompleted.
            requester.BeginRequest(GetUserInfoUrl, 0, "GET");
        }

        internal override void ProcessResponseDataOfAuthorize(string data)
        {
            NetEaseAuthorizeInfo info = new NetEaseAuthorizeInfo();
            // Only the token and its lifetime are read, so UserID stays null. For
            // "access_token=abc&expires_in=3600" this gives "abc" and 3600.
            info.AccessToken = Utility.GetRegexContent("(?<=access_token=)[^&]*", data);
            info.Expires = Convert.ToInt32(Utility.GetRegexContent("(?<=expires_in=)[^&]*", data));

            // This must come before GetUserInfoAsync, because its reply handler looks this info up
            // to attach UserInfo.
            Helper.AuthorizeManager.Save(info, SocialType);

            GetUserInfoAsync(info);
        }

        public override void RevokeAuthorizeAysnc()
        {
            throw new NotSupportedException();
        }

        public override void ShareText(string text)
        {
            NetEaseAuthorizeInfo info = Helper.AuthorizeManager.GetAuthorizeInfo(SocialType) as NetEaseAuthorizeInfo;
            if (info != null)
            {
                var requester = new HttpWebRequester();
                requester.PostContentType = ContentType.APPLICATION_X_WWW_FORM_URLENCODED;
                // The text is URL-encoded here before it is added to the form.
                requester.Parameters.Add(new RequestParameter("status", System.Net.WebUtility.UrlEncode(text)));
                requester.Parameters.Add(new RequestParameter("access_token", info.AccessToken));
                requester.RequestCompleted += new RequestCompletedEventHandler(requester_RequestCompleted);
                requester.BeginRequest(UpdateStatusUrl, 1, "POST");
            }
        }

        public override void ShareTextWithImage(string text, byte[] imgdata)
        {
            NetEaseAuthorizeInfo info = Helper.AuthorizeManager.GetAuthorizeInfo(SocialType) as NetEaseAuthorizeInfo;
            if (info != null)
            {
                var requester = new HttpWebRequester();
                requester.PostContentType = ContentType.MULTIPART_FORM_DATA;
                // The upload carries only the picture; the text is added in the later ShareText
                // call.
                requester.Parameters.Add(new RequestParameter("pic", imgdata));
                requester.Parameters.Add(new RequestParameter("access_token", info.AccessToken));
                // This handler takes the place of requester_RequestCompleted for the upload. For a
                // successful upload, ShareCompleted is raised once, by the reply to the follow-up
                // ShareText.
                requester.RequestCompleted += (e) =>
                {
                    AsyncEventArgs args = new AsyncEventArgs();
                    if (e.Error == null)
                    {
                        string flag = "upload_image_url";

                        // If the reply lacks the address key, no share follows and ShareCompleted
                        // carries the reply's error.
                        if (e.Result.Contains(flag))
                        {
                            // The lookbehind skips the quoted key, the colon and the opening
                            // quote, then takes text up to the next quote. For "upload_image_url"
                            // : "abc" the result is abc.
                            string pattern = "(?<=\"" + flag + "\"[\\s\\S]*?:[\\s\\S]*?\").*?(?=\")";
                            string image_url = Utility.GetRegexContent(pattern, e.Result);
                            if (!string.IsNullOrEmpty(image_url))
                            {
                                // The address is appended with no separator, so text "hi" and
                                // address "abc" give "hiabc". If no address is found, the text is
                                // shared alone.
                                text += image_url;
                            }
                            ShareText(text);
                        }
                        else
                        {
                            // The ?? fallback keeps Error non-null even when the reply does not
                            // parse as ErrorBase.
                            args.Error = Helper.JsonConverter.GetObjectFromJsonString<ErrorBase>(e.Result) ?? new ErrorBase();
                            OnShareCompleted(args);
                        }
                    }
                    else
                    {
                        args.Error = new ErrorBase(e.Error);

                        OnShareCompleted(args);
                    }
                };
                requester.BeginRequest(UploadImageUrl, "POST");
            }
        }

        private void requester_RequestCompleted(RequestCompletedEventArgs e)
        {
            AsyncEventArgs args = new AsyncEventArgs();
            // ctx is the tag from BeginRequest: 0 for the profile reply, 1 for ShareText.
            int ctx = Convert.ToInt32(e.UserData);

            if (e.Error == null)
            {
                // Each reply is also parsed as ErrorBase, and a non-zero ErrorCode marks failure.
                ErrorBase error = Helper.JsonConverter.GetObjectFromJsonString<ErrorBase>(e.Result);
                if (error != null && error.ErrorCode != 0)
                {
                    args.Error = error;
                }

                if (ctx == 0)
                {
                    // Result is set whenever saved info exists, even if args.Error was just set,
                    // so handlers may get both. Without saved info, Result stays null.
                    NetEaseAuthorizeInfo authorizeinfo = Helper.AuthorizeManager.GetAuthorizeInfo(SocialType) as NetEaseAuthorizeInfo;
                    if (authorizeinfo != null)
                    {
                        UserInfo userinfo = new UserInfo();
                        userinfo.Fill(e.Result, SocialType);
                        authorizeinfo.UserInfo = userinfo;
                        args.Result = authorizeinfo;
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
                // Network failures are wrapped in ErrorBase and routed by the same tag.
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
