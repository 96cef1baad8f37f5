/*
 * Builds requests for a microblog service whose data calls each carry the app key, the access
 * token, the user's OpenID and a fixed oauth_version of 2.a. The authorize address asks for a
 * token in the redirect. After that, the stored TencentAuthorizeInfo supplies the token and OpenID
 * for posting, while user info uses the info passed in. Each request is tagged SHARE or
 * GET_USERINFO and finished by one handler. That handler parses the JSON reply into an error or a
 * UserInfo and raises the matching event. The music and video share methods have empty bodies, so
 * they send nothing and raise no event.
 */
using System;
using System.Collections.Generic;
using SuperSocialShare.Helper;
using SuperSocialShare.Authorize;
using SuperSocialShare.Error;

namespace SuperSocialShare.Clients
{
    /// <summary>
    /// 腾讯开放平台的API参数要求较高，请求的参数往往需要加密后才能使访问通过。（不过这些加密方法都比较常规）
    /// 由于腾讯的API和SDK实在很优秀，病人的缺陷在于腾讯没兼容wp平台，为了弥补，这里的代码参考了腾讯官方库，
    /// （增加了RelevantAction数量，以区分一些请求）
    /// </summary>
    public class TencentClient:SocialClient
    {

        /// <summary>
        /// 基本的API的URL（主要用于SinaSDK）
        /// </summary>
        protected override string BaseAPIUrl
        {
            get
            {
                // This returns whatever the base class defines. None of the requests in this class
                // read it.
                return base.BaseAPIUrl;
            }
        }

        /// <summary>
        /// AccessToken 的 URL
        /// </summary>
        protected override string GetAccessTokenUrl
        {
            get { return "https://open.t.qq.com/cgi-bin/oauth2/authorize"; }
        }

        /// <summary>
        /// 授权的URL
        /// </summary>
        protected override string AuthorizeUrl
        {
            get { return @"https://open.t.qq.com/cgi-bin/oauth2/authorize"; }
        }

        /// <summary>
        /// 获取用户信息的URL
        /// </summary>
        protected override string GetUserInfoUrl
        {
            get { return @"https://open.t.qq.com/api/user/info"; }
        }

        public override SocialType SocialType
        {
            // This value is the key used to fetch the stored TencentAuthorizeInfo before each
            // share, and it is passed to UserInfo.Fill.
            get { return SuperSocialShare.SocialType.Tencent; }
        }

        /// <summary>
        /// 获得用户授权页面
        /// 参考接口：http://wiki.opensns.qq.com/wiki/MobileSDK%E6%96%87%E6%A1%A3.html
        /// <para>请求协议：GET/POST</para>
        /// <para>请求url：见下文各接口</para>
        /// <para>请求参：oauth协议规定的请求参数外，各接口功能性参数见下文。</para>
        /// <para>返回数据：根据format来决定，支持xml和json格式</para>
        /// </summary>
        /// <returns>跳转网页</returns>
        public override string GetRequestAuthorizeUrl()
        {
            // response_type token makes the callback carry the access token itself, so no
            // code-for-token request is made from this class.
            Dictionary<string, object> inputDic = new Dictionary<string, object>()
            {
                {"client_id",ClientId},
                {"response_type","token"},
                {"redirect_uri",CallbackUrl}
            };

            // The three pairs are appended as a query string to the authorize address; the
            // returned string is the page the user is sent to.
            return Utility.BuildQueryString(this.AuthorizeUrl, inputDic);
        }

        public override void GetUserInfoAsync(AuthorizeInfo info)
        {
            // Info of any other type is ignored: no request goes out and GetUserInfoCompleted is
            // never raised.
            TencentAuthorizeInfo tencentInfo = info as TencentAuthorizeInfo;
            if (tencentInfo != null)
            {
                var requester = new HttpWebRequester();
                // format json asks for a JSON reply, which the handler passes unchanged to
                // UserInfo.Fill. oauth_consumer_key carries the ClientId.
                requester.Parameters.Add(new RequestParameter("format", "json"));
                requester.Parameters.Add(new RequestParameter("oauth_consumer_key", ClientId));
                requester.Parameters.Add(new RequestParameter("access_token", tencentInfo.AccessToken));
                // The OpenID is sent alongside the token, and both come from the same
                // authorization object.
                requester.Parameters.Add(new RequestParameter("openid", tencentInfo.OpenID));
                requester.Parameters.Add(new RequestParameter("oauth_version", "2.a"));

                requester.RequestCompleted += requester_RequestCompleted;
                // Here the parameters are sent through the requester on a GET, whereas ShareText
                // puts them in the URL.
                requester.BeginRequest(GetUserInfoUrl, RelevantAction.GET_USERINFO, "GET");
            }
        }

        #region share method
        /// <summary>
        /// 发送文本
        /// 接口参考：http://wiki.opensns.qq.com/wiki/API%E6%96%87%E6%A1%A3/con_t/t_add-con_t
        /// URI	http://open.t.qq.com/api/t/add
        /// 请求类型	POST
        /// 请求内容（Content-Type: application/x-www-form-urlencoded） ：XML或JSON
        /// 返回值：XML或JSON
        /// 频率限制：1/1s，30/30s，150/300s，600/3600s
        /// </summary>
        /// <param name="content"></param>
        public override void ShareText(string content)
        {
            /*
                功能说明: 发布一条广播消息
                请求地址： http://open.t.qq.com/api/t/add  POST
                准备
                所有api openkey 和openid均通过 sdk获得，具体参考span4
                注：以下接口如无特殊说明，所有返回参数均为Xml格式，且根节点均为

                参数列表
                Format： Xml
                Content: hello tencent weibo api
                oauth_consumer_key: YOUR_APP_ID
                access_token:YOUR_ACCESS_TOKEN
                openid:YOUR_OPENID
                oauth_version:2.a
                scope:all
                错误码说明: 错误码：100013错误描述：content超长，最大长度为140 
                错误码：100012错误描述：content为空 

             */
            var authorizeInfo = AuthorizeManager.GetAuthorizeInfo(this.SocialType) as TencentAuthorizeInfo;
            // With no stored TencentAuthorizeInfo nothing is sent and ShareCompleted is not
            // raised.
            if (authorizeInfo != null)
            {
                // Every pair, the text included, is placed in the URL query below. The POST is
                // sent without body parameters, and scope is sent as all.
                Dictionary<string, object> inputDic = new Dictionary<string, object>()
                {
                    {"format","json"}, // 可以使用xml或者json
                    {"content",content},
                    {"oauth_consumer_key",ClientId},
                    {"access_token",authorizeInfo.AccessToken},
                    {"openid",authorizeInfo.OpenID},
                    {"oauth_version","2.a"},
                    {"scope","all"},
                };
                // The endpoint address is written out here rather than taken from a property.
                // BuildQueryString appends the pairs above to it.
                string url = Utility.BuildQueryString("https://open.t.qq.com/api/t/add", inputDic);

                var requester = new HttpWebRequester();
                requester.RequestCompleted += requester_RequestCompleted;
                // SHARE routes the reply to the branch that parses a TencentError and decides
                // success.
                requester.BeginRequest(url, RelevantAction.SHARE, "POST");
            }
        }

        /// <summary>
        /// 发送图文
        /// wiki.opensns.qq.com/wiki/API%E6%96%87%E6%A1%A3/con_t/t_add_pic %E6%96%87%E6%A1%A3/con_t/t_add-con_t
        /// http://wiki.opensns.qq.com/wiki/API%E6%96%87%E6%A1%A3/con_t/t_add_pic
        /// URI	http://open.t.qq.com/api/t/add_pic
        /// 请求类型	POST
        /// 请求内容（Content-Type: multipart/form-data ） ：XML或JSON格式的请求参数
        /// 返回值：XML或JSON
        /// 接口频率限制: 1/1s，30/30s，150/300s，600/3600s
        /// </summary>
        /// <param name="content"></param>
        /// <param name="imgdata"></param>
        public override void ShareTextWithPicture(string content, byte[] imgdata)
        {
            /*
                文档规定从HttpPost中获取的参数
                format json，可用xml
                content string 必填l内容
                pic file 必填l图片,上传文件大小限制1M，文件量大限制1024*768
                jing double 选填l经度
                wei double 选填l纬度
                clientip string 选填l用户ip
                syncflag uint 选填l是否同步到微博 0、正常同步，1、不同步
                compatibleflag Bit 选填l某些特殊需求字段，一般为0，bit0-容错兼容1-兼容
                oauth_consumer_key string l支持OAuth1.0协议，请求的应用标识。
                access_token string l访问令牌
                openid string lOpenID
                oauth_version string l固定值：2.a
                scope string lOAuth2.0获取的权限scope
             */
            var authorizeInfo = AuthorizeManager.GetAuthorizeInfo(this.SocialType) as TencentAuthorizeInfo;
            if (authorizeInfo != null)
            {
                // Picture posts go to a different endpoint from plain text.
                string url = @"https://open.t.qq.com/api/t/add_pic";

                var requester = new HttpWebRequester();
                // Unlike ShareText, every field goes in a multipart body, so the image can travel
                // as a file part named pic.
                requester.PostContentType = ContentType.MULTIPART_FORM_DATA;
                requester.Parameters.Add(new RequestParameter("format", "json"));
                // The content and the picture bytes go into the multipart body as they are.
                requester.Parameters.Add(new RequestParameter("content", content));
                requester.Parameters.Add(new RequestParameter("pic", imgdata));
                requester.Parameters.Add(new RequestParameter("oauth_consumer_key", ClientId));
                requester.Parameters.Add(new RequestParameter("access_token", authorizeInfo.AccessToken));
                requester.Parameters.Add(new RequestParameter("openid", authorizeInfo.OpenID));
                requester.Parameters.Add(new RequestParameter("oauth_version", "2.a"));
                requester.Parameters.Add(new RequestParameter("scope", "all"));

                requester.RequestCompleted += requester_RequestCompleted;
                // The tag is SHARE, as for text, so both replies are judged by the same error-code
                // rule.
                requester.BeginRequest(url, RelevantAction.SHARE, "POST");
            }
        }

        /// <summary>
        /// 发布带音乐的微博
        /// 未实现。腾讯微博的架构中，没有一个简洁的音乐模块。
        /// </summary>
        /// <param name="text"></param>
        /// <param name="musicurl"></param>
        public override void ShareTextWithMusic(string text, string musicurl)
        {
        }

        /// <summary>
        /// 发布带视频的微博
        /// 腾讯没有对视频微博进行专门的分割，图片和视频是混在一起的。
        /// </summary>
        /// <param name="text"></param>
        /// <param name="videourl"></param>
        public override void ShareTextWithVideo(string text, string videourl)
        {
            // 什么都没做
        }
        #endregion

        #region 请求完成事件回调
        /// <summary>
        /// 此事件主要负责处理请求后获得的信息
        /// </summary>
        /// <param name="e"></param>
        void requester_RequestCompleted(RequestCompletedEventArgs e)
        {
            AsyncEventArgs eventArgs = new AsyncEventArgs();
            // Only SHARE and GET_USERINFO have cases, and these are the only two codes this class
            // sends. Any other code would fall through with no event.
            int iRelevantAction = Convert.ToInt32(e.UserData);
            // A failed request raises the same completion event as its reply would.
            if (e.Error == null)
            {
                switch (iRelevantAction)
                {
                    case RelevantAction.SHARE:
                        TencentError error = JsonConverter.GetObjectFromJsonString<TencentError>(e.Result);
                        // A reply that yields no error object, or one whose ErrorCode is 0, counts
                        // as posted. A reply whose parsed ErrorCode is nonzero is reported as
                        // failed, with that error attached.
                        bool success = error == null || error.ErrorCode == 0;
                        OnShareCompleted(success, error);
                        break;
                    case RelevantAction.GET_USERINFO:
                        UserInfo userinfo = new UserInfo();
                        // Fill receives the raw reply string and this client's type; the result
                        // goes out as the event's Result.
                        userinfo.Fill(e.Result, this.SocialType);
                        eventArgs.Result = userinfo;
                        OnGetUserInfoCompleted(eventArgs);
                        break;
                }
            }
            else
            {
                // The exception is stored before the switch, but only the user-info branch passes
                // eventArgs on.
                eventArgs.Error = e.Error;
                switch (iRelevantAction)
                {
                    case RelevantAction.SHARE:
                        // A transport error has no service body, so only the exception message is
                        // passed to the share event.
                        OnShareCompleted(false, new ErrorBase() { ErrorMessage = e.Error.Message });
                        break;
                    case RelevantAction.GET_USERINFO:
                        OnGetUserInfoCompleted(eventArgs);
                        break;
                }
            }
        }
        #endregion
    }
}
