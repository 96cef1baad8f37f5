/*
 * Builds the request addresses and HTTP calls for one social service: an authorize page that
 * returns the token directly in the redirect, a user-info lookup, and posts of text or text with a
 * picture. Each call creates its own requester, tags it with a RelevantAction code and sends its
 * completion to one shared handler. That handler turns the reply into a share result or a filled
 * UserInfo and raises the matching base-class event. Both share methods read the stored
 * authorization for this SocialType, so it has to be saved before a share is started.
 */
using System;
using System.Collections.Generic;
using SuperSocialShare.Helper;
using SuperSocialShare.Authorize;
using SuperSocialShare.Error;

namespace SuperSocialShare.Clients
{
    /// <summary>
    /// 开心网SDK，目前实现了请求授权，分享纯文本，以及获取用户信息
    /// 来自于官方文档：http://wiki.open.kaixin001.com/mobile
    /// </summary>
    public class KaixinClient:SocialClient
    {
        protected override string AuthorizeUrl
        {
            get
            {
                return "https://api.kaixin001.com/oauth2/authorize";
            }
        }

        protected override string ShareUrl
        {
            get { return "https://api.kaixin001.com/records/add.json"; }
        }

        protected override string GetUserInfoUrl
        {
            get { return "https://api.kaixin001.com/users/me.json"; }
        }

        public override SocialType SocialType
        {
            // This value is also the key the share methods use to look up the stored
            // authorization, and it is passed to UserInfo.Fill in the handler.
            get { return SuperSocialShare.SocialType.KaiXin; }
        }

        public override string GetRequestAuthorizeUrl()
        {
            // response_type token makes the callback carry the access token itself, so no separate
            // request exchanges a code for it. scope create_records asks for permission to post
            // records.
            Dictionary<string, object> inputDic = new Dictionary<string, object>()
            {
                {"client_id",ClientId},
                {"scope","create_records"},
                {"response_type","token"},
                {"oauth_client",1},
                {"redirect_uri",CallbackUrl}
            };

            return Utility.BuildQueryString(this.AuthorizeUrl, inputDic);
        }

        public override void GetUserInfoAsync(AuthorizeInfo info)
        {
            // The caller's info supplies the token, not the stored authorization, so this can run
            // before that info is saved. The token goes as a form-encoded POST field rather than
            // in the URL.
            var requester = new HttpWebRequester();
            requester.PostContentType = ContentType.APPLICATION_X_WWW_FORM_URLENCODED;
            requester.Parameters.Add(new RequestParameter("access_token", info.AccessToken));
            requester.RequestCompleted += requester_RequestCompleted;
            // GET_USERINFO comes back as e.UserData, which is how the shared handler picks its
            // branch.
            requester.BeginRequest(GetUserInfoUrl, RelevantAction.GET_USERINFO, "POST");
        }

        /// <summary>
        /// 开心网的发布分享接口允许的参数相当多，具体可以参看原始官方文档。
        /// </summary>
        /// <param name="text"></param>
        public override void ShareText(string text)
        {
            // Without a stored Kaixin authorization the method returns without sending a request
            // and without raising ShareCompleted.
            var authorizeInfo = AuthorizeManager.GetAuthorizeInfo(this.SocialType) as KaixinAuthorizeInfo;
            if (authorizeInfo != null)
            {
                var requester = new HttpWebRequester();
                // Both share methods post multipart to the same ShareUrl with the SHARE tag, so
                // one handler branch reads both replies.
                requester.PostContentType = ContentType.MULTIPART_FORM_DATA;
                requester.Parameters.Add(new RequestParameter("content", text));
                requester.Parameters.Add(new RequestParameter("access_token", authorizeInfo.AccessToken));
                requester.RequestCompleted += requester_RequestCompleted;
                requester.BeginRequest(ShareUrl, RelevantAction.SHARE, "POST");
            }
        }

        public override void ShareTextWithPicture(string text, byte[] imgdata)
        {
            var authorizeInfo = AuthorizeManager.GetAuthorizeInfo(this.SocialType) as KaixinAuthorizeInfo;
            if (authorizeInfo != null)
            {
                var requester = new HttpWebRequester();
                requester.PostContentType = ContentType.MULTIPART_FORM_DATA;
                requester.Parameters.Add(new RequestParameter("content", text));
                // The image bytes are added as a raw part named pic; nothing here checks their
                // size or format.
                requester.Parameters.Add(new RequestParameter("pic", imgdata));
                requester.Parameters.Add(new RequestParameter("access_token", authorizeInfo.AccessToken));
                requester.RequestCompleted += requester_RequestCompleted;
                requester.BeginRequest(ShareUrl, RelevantAction.SHARE, "POST");
            }
        }

        void requester_RequestCompleted(RequestCompletedEventArgs e)
        {
            AsyncEventArgs eventArgs = new AsyncEventArgs();
            // The action code passed to BeginRequest is read back here. A code other than SHARE or
            // GET_USERINFO matches no case and raises no event.
            int iRelevantAction = Convert.ToInt32(e.UserData);
            // A failed request raises the same completion event as its reply would.
            if (e.Error == null)
            {
                switch (iRelevantAction)
                {
                    case RelevantAction.SHARE:
                        KaixinError error = JsonConverter.GetObjectFromJsonString<KaixinError>(e.Result);
                        // A reply that parses to no error object, or to one whose ErrorCode is 0,
                        // counts as success. Any other code is reported as a failure along with
                        // the parsed error.
                        bool success = error == null || error.ErrorCode == 0;
                        OnShareCompleted(success, error);
                        break;
                    case RelevantAction.GET_USERINFO:
                        UserInfo userinfo = new UserInfo();
                        userinfo.Fill(e.Result, this.SocialType);
                        eventArgs.Result = userinfo;
                        OnGetUserInfoCompleted(eventArgs);
                        break;
                }
            }
            else
            {
                eventArgs.Error = e.Error;
                switch (iRelevantAction)
                {
                    case RelevantAction.SHARE:
                        // A transport failure has no service error body, so a plain ErrorBase
                        // carries only the exception message.
                        OnShareCompleted(false, new ErrorBase() { ErrorMessage = e.Error.Message });
                        break;
                    case RelevantAction.GET_USERINFO:
                        OnGetUserInfoCompleted(eventArgs);
                        break;
                }
            }
        }
    }
}
