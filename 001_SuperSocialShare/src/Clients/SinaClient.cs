/*
 * Runs the full OAuth 2 code flow for one microblog service and posts status updates. The
 * authorize address asks for a code, which GetAccessTokenAsync exchanges for a token. The shared
 * completion handler keeps the parsed SinaAuthorizeInfo in AuthorizeInfo before raising its event.
 * Share and revoke calls read the stored authorization, while user info takes it as an argument.
 * Every request is tagged with a RelevantAction code, so the single handler can choose how to
 * parse the reply and which event to raise. A successful revoke also deletes the stored
 * authorization.
 */
using System;
using System.Collections.Generic;
using SuperSocialShare.Authorize;
using SuperSocialShare.Helper;
using SuperSocialShare.Error;

namespace SuperSocialShare.Clients
{
    /// <summary>
    /// 新浪微博SDK，目前实现了请求授权，获取accesstoken,获取用户信息，发表微博（纯文本，纯文本+图片）
    /// </summary>
    public class SinaClient:SocialClient
    {
        /// <summary>
        /// 新浪微博的API地址
        /// </summary>
        protected override string BaseAPIUrl
        {
            get
            {
                // This is the version-2 API root. The endpoint properties below write out their
                // full addresses as literals instead of building on it.
                return "https://api.weibo.com/2/";
            }
        }

        /// <summary>
        /// 新浪微博OAuth的authorize接口的URL
        /// </summary>
        protected override string AuthorizeUrl
        {
            get { return "https://open.weibo.cn/oauth2/authorize"; }
        }

        protected override string GetAccessTokenUrl
        {
            get { return @"https://api.weibo.com/oauth2/access_token"; }
        }

        protected override string GetUserInfoUrl
        {
            get { return @"https://api.weibo.com/2/users/show.json"; }
        }

        /// <summary>
        /// 撤销授权的URL
        /// </summary>
        protected override string RevokeAuthorizeUrl
        {
            get { return @"https://api.weibo.com/oauth2/revokeoauth2"; }
        }

        /// <summary>
        /// 新浪微博的发泡地址
        /// </summary>
        protected override string ShareUrl
        {
            get { return @"https://api.weibo.com/2/statuses/update.json"; }
        }

        /// <summary>
        /// 发送带图片的微博的URL
        /// </summary>
        protected string UploadImageUrl
        {
            // Posts that carry a picture go to this separate upload host instead of ShareUrl.
            get { return @"https://upload.api.weibo.com/2/statuses/upload.json"; }
        }

        public override SocialType SocialType
        {
            get { return SuperSocialShare.SocialType.Sina; }
        }

        /// <summary>
        /// 返回一个请求网址，服务器会对这个网址返回OAuthInfo
        /// </summary>
        /// <returns></returns>
        public override string GetRequestAuthorizeUrl()
        {
            // response_type code makes the callback carry a code rather than a token, and that
            // code is what GetAccessTokenAsync needs. display mobile asks for the mobile page
            // layout.
            Dictionary<string, object> inputDic = new Dictionary<string, object>()
            {
                {"client_id",ClientId},
                {"display","mobile"},
                {"response_type", "code"},
                {"redirect_uri",CallbackUrl}
            };

            return Utility.BuildQueryString(this.AuthorizeUrl, inputDic);
        }
        /// <summary>
        /// 使用POST方法访问新浪微博的API，返回的authorizeinfo是Json字符串，反序列化即得到新浪微博OAuthInfo对象
        /// API：https://api.weibo.com/oauth2/access_token
        /// 提交方式：POST
        /// 请求内容：
        ///  client_id	true	string	申请应用时分配的AppKey。
        ///  client_secret	true	string	申请应用时分配的AppSecret。
        ///  grant_type	true	string	请求的类型，填写authorization_code
        ///  code:true	string	调用authorize获得的code值。
        ///  redirect_uri	true	string	回调地址，需需与注册应用里的回调地址一致。
        /// </summary>
        /// <param name="code"></param>
        public override void GetAccessTokenAsync(string code)
        {
            // CallbackUrl is the same value used in GetRequestAuthorizeUrl, so both steps of the
            // flow name one redirect address.
            Dictionary<string, object> inputDic = new Dictionary<string, object>()
            {
                {"client_id",ClientId},
                {"client_secret",ClientSecret},
                {"grant_type","authorization_code"},
                {"code",code},
                {"redirect_uri",CallbackUrl}
            };
            // All five fields go into the query string. The POST is sent with no body parameters
            // added to the requester.
            var url = Utility.BuildQueryString(this.GetAccessTokenUrl, inputDic);
            var requester = new HttpWebRequester();
            requester.RequestCompleted += requester_RequestCompleted;
            // The reply is handled in the GET_AUTHORIZEINFO branch, which keeps the parsed token
            // in AuthorizeInfo and raises GetAuthorizeInfoCompleted.
            requester.BeginRequest(url, RelevantAction.GET_AUTHORIZEINFO, "POST");
        }

        /// <summary>
        /// 使用GET访问新浪微博的API，返回的userInfo是Json字符串，反序列化得到userInfo对象
        /// </summary>
        /// <param name="info"></param>
        public override void GetUserInfoAsync(AuthorizeInfo info)
        {
            var requester = new HttpWebRequester();
            // Both the token and the user id come from the passed info, so the object returned by
            // the token exchange can be used directly. They are sent as parameters of a GET.
            requester.Parameters.Add(new RequestParameter("access_token", info.AccessToken));
            requester.Parameters.Add(new RequestParameter("uid", info.UserID));
            requester.RequestCompleted += requester_RequestCompleted;
            requester.BeginRequest(GetUserInfoUrl,RelevantAction.GET_USERINFO,"GET");
        }

        /// <summary>
        /// 撤销授权
        /// 接口参考：http://open.weibo.com/wiki/OAuth2/revokeoauth2
        /// 请求信息如下：
        /// URI GET/POST	https://api.weibo.com/oauth2/revokeoauth2
        /// Content-Type	application/json; charset=UTF-8
        /// 参数：
        /// access_token	required	授权用户的access_token。
        /// 返回值：
        /// 如果一个访问用户已经撤销授权，新浪微博会返回HTTP 400 Bad Request状态代码，
        /// 同时它的errror_code的值为21332 (with a credentials error)。
        /// </summary>
        public override void RevokeAuthorizeAysnc()
        {
            // Only a stored authorization of the Sina type is revoked. With none, no request goes
            // out and RevokeAuthorizeCompleted is not raised.
            if (AuthorizeManager.GetAuthorizeInfo(this.SocialType) is SinaAuthorizeInfo)
            {
                SinaAuthorizeInfo info = (SinaAuthorizeInfo)AuthorizeManager.GetAuthorizeInfo(this.SocialType);
                Dictionary<string, object> inputDic = new Dictionary<string, object>()
                {
                    {"access_token",info.AccessToken}
                };

                // The token travels in the URL query, and the request is a GET with no other
                // parameters.
                string url = Utility.BuildQueryString(RevokeAuthorizeUrl, inputDic);

                HttpWebRequester requester = new HttpWebRequester();
                requester.RequestCompleted += requester_RequestCompleted;
                // REVOKE_AUTHORIZE routes the reply to the branch that decides whether to delete
                // the stored authorization.
                requester.BeginRequest(url, RelevantAction.REVOKE_AUTHORIZE, "GET");
            }
        }

        #region ShareAPI

        /// <summary>
        /// 上传纯文本
        /// URI POST	https://api.weibo.com/2/statuses/update.json
        /// 该接口用于发送纯文本微博信息。
        /// 该接口等同于POST statuses/upload，但不需要上传图片。
        /// 请求参数：
        ///  access_token:true	string	采用OAuth授权方式为必填参数，其他授权方式不需要此参数，OAuth授权后获得。
        /// ( *status	true	string	要发布的微博文本内容，必须做URLencode，内容不超过140个汉字。)
        ///  visible	false	int	微博的可见性，0：所有人能看，1：仅自己可见，2：密友可见，3：指定分组可见，默认为0。
        ///  list_id	false	string	微博的保护投递指定分组ID，只有当visible参数为3时生效且必选。
        ///  lat	false	float	纬度，有效范围：-90.0到+90.0，+表示北纬，默认为0.0。
        ///  long	false	float	经度，有效范围：-180.0到+180.0，+表示东经，默认为0.0。
        ///  annotations	false	string	元数据，主要是为了方便第三方应用记录一些适合于自己使用的信息，每条微博可以包含一个或者多个元数据，必须以json字串的形式提交，字串长度不超过512个字符，
        ///           具体内容可以自定，例如：[{"type":baidu," string":user},{"type":{"type":hupu,"business_type":1,"data":{"uid":101022,"nick":Yankees}}]；
        ///           ppdou开发者可将信息储存在其中，从而可以在微博审核、微博评论等sdk回调内容中获取此信息，加强安全性，避免伪造post请求。
        ///  rip	false	string	开发者上报的操作用户真实IP，形如：203.0.113.1。
        /// 返回值 
        /// 参数	类型	说明
        /// status	object	微博消息结构体，详见 返回结果说明据。
        /// 示例
        /// 参考：http://open.weibo.com/wiki/2/statuses/update
        /// </summary>
        /// <param name="text"></param>
        public override void ShareText(string text)
        {
            // Without a stored Sina authorization nothing is sent and ShareCompleted is not
            // raised.
            var authorizeInfo = AuthorizeManager.GetAuthorizeInfo(this.SocialType) as SinaAuthorizeInfo;
            if (authorizeInfo != null)
            {
                var requester = new HttpWebRequester();
                requester.PostContentType = ContentType.APPLICATION_X_WWW_FORM_URLENCODED;
                requester.Parameters.Add(new RequestParameter("access_token", authorizeInfo.AccessToken));
                // The status text is URL-encoded before it is added; for example, an & in the text
                // becomes %26.
                requester.Parameters.Add(new RequestParameter("status", System.Net.HttpUtility.UrlEncode(text)));
                requester.RequestCompleted += requester_RequestCompleted;
                requester.BeginRequest(ShareUrl, RelevantAction.SHARE_TEXT, "POST");
            }
        }

        /// <summary>
        /// 发布带图片的微博，总的功能应该跟上个是一样的，但微博只允许图片不能包含其他资源
        /// 测试过程中，能发布png，jpg，gif格式的图片。图片大小不能大于5M
        /// 参考：http://open.weibo.com/wiki/2/statuses/upload
        /// </summary>
        /// <param name="text"></param>
        /// <param name="imgdata"></param>
        public override void ShareTextWithPicture(string text, byte[] imgdata)
        {
            var authorizeInfo = AuthorizeManager.GetAuthorizeInfo(this.SocialType) as SinaAuthorizeInfo;
            if (authorizeInfo != null)
            {
                var requester = new HttpWebRequester();
                requester.PostContentType = ContentType.MULTIPART_FORM_DATA;
                requester.Parameters.Add(new RequestParameter("access_token", authorizeInfo.AccessToken));
                // The same encoded status is sent as a multipart field next to the raw image
                // bytes.
                requester.Parameters.Add(new RequestParameter("status", System.Net.HttpUtility.UrlEncode(text)));
                requester.Parameters.Add(new RequestParameter("pic", imgdata));
                requester.RequestCompleted += requester_RequestCompleted;
                // The SHARE_TEXT tag sends this reply through the same branch as a text-only post,
                // so both report through OnShareCompleted.
                requester.BeginRequest(UploadImageUrl, RelevantAction.SHARE_TEXT, "POST");
            }
        }

        #endregion

        #region 请求完成回调
        void requester_RequestCompleted(RequestCompletedEventArgs e)
        {
            AsyncEventArgs eventArgs = new AsyncEventArgs();
            // The action code given to BeginRequest is read back here. An unknown code matches no
            // case and raises no event.
            int iRelevantAction = Convert.ToInt32(e.UserData);
            if (e.Error == null)
            {
                switch (iRelevantAction)
                {
                    case RelevantAction.GET_AUTHORIZEINFO:
                        // If parsing yields no SinaAuthorizeInfo, AuthorizeInfo keeps its previous
                        // value. The event still fires, with Result left unset and no Error.
                        var authorizeInfo = JsonConverter.GetObjectFromJsonString(e.Result, typeof(SinaAuthorizeInfo)) as SinaAuthorizeInfo;
                        if (authorizeInfo != null)
                        {
                            eventArgs.Result = authorizeInfo;
                            AuthorizeInfo = authorizeInfo;
                        }
                        OnGetAuthorizeInfoCompleted(eventArgs);
                        break;
                    case RelevantAction.GET_USERINFO:
                        UserInfo userinfo = new UserInfo();
                        // The service type is named directly here rather than through the
                        // SocialType property, which returns the same value.
                        userinfo.Fill(e.Result, SocialType.Sina);
                        eventArgs.Result = userinfo;
                        OnGetUserInfoCompleted(eventArgs);
                        break;
                    case RelevantAction.SHARE_TEXT:
                        // 正常发布后返回的值为status的一些属性，具体参考Api。
                        SinaError error = JsonConverter.GetObjectFromJsonString(e.Result, typeof(SinaError)) as SinaError;
                        // A normal reply is a status object. If it yields no error object, or one
                        // with ErrorCode 0, the post counts as successful. A nonzero code is
                        // reported as a failure together with that error.
                        bool success = error == null || error.ErrorCode == 0;
                        OnShareCompleted(success, error);
                        break;
                    case RelevantAction.REVOKE_AUTHORIZE:
                        // 新浪返回的信息：
                        //{
                        //    "result":"true"
                        //}
                        SinaRevokeAuthorizeResult sinaResult = JsonConverter.GetObjectFromJsonString(e.Result, typeof(SinaRevokeAuthorizeResult)) as SinaRevokeAuthorizeResult ?? new SinaRevokeAuthorizeResult();
                        // A reply that does not parse falls back to a default result. The stored
                        // authorization is deleted only when IsSuccess is true, so an unsuccessful
                        // revoke leaves the token in place.
                        if (sinaResult.IsSuccess)
                        {
                            AuthorizeManager.DeleteAuthorizeInfo(this.SocialType);
                        }
                        OnRevokeAuthorizeCompleted(sinaResult);
                        break;
                }
            }
            else
            {
                // A failed share or revoke is reported as unsuccessful.
                eventArgs.Error = e.Error;
                // Each action raises the same event it would raise on success. The token and
                // user-info events carry the exception in Error.
                switch (iRelevantAction)
                {
                    case RelevantAction.GET_AUTHORIZEINFO:
                        OnGetAuthorizeInfoCompleted(eventArgs);
                        break;
                    case RelevantAction.GET_USERINFO:
                        OnGetUserInfoCompleted(eventArgs);
                        break;
                    case RelevantAction.SHARE_TEXT:
                        // A transport failure has no service body, so only the exception message
                        // reaches the share event.
                        OnShareCompleted(false, new ErrorBase() { ErrorMessage = e.Error.Message });
                        break;
                    case RelevantAction.REVOKE_AUTHORIZE:
                        // A fresh default result is passed in place of a parsed reply; the
                        // exception itself does not reach the revoke event.
                        OnRevokeAuthorizeCompleted(new SinaRevokeAuthorizeResult());
                        break;
                }
            }
        }
        #endregion

    }
}
