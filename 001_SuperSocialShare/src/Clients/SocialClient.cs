/*
 * Defines the common shape of a social-network client: app credentials, the current authorization,
 * a set of endpoint URLs, and operations to authorize, fetch a profile, share and revoke. Every
 * operation and URL here is a virtual placeholder that does nothing or returns an empty string, so
 * real behavior comes only from overriding them. Results are reported through four events, each
 * raised by a protected On… method for an overriding operation to call when its work ends. Nothing
 * in this class calls those methods, so a bare instance never fires a handler, and the class
 * itself imposes no order of calls.
 */
using System;
using SuperSocialShare.Authorize;
using SuperSocialShare.Error;

namespace SuperSocialShare.Clients
{
    /// <summary>
    /// 微博社区客户端基类
    /// </summary>
    public class SocialClient
    {
        /// <summary>
        /// 当获取授权信息操作完成时发生
        /// </summary>
        public event GetAuthorizeInfoCompletedEventHandler GetAuthorizeInfoCompleted;

        /// <summary>
        /// 获取用户授权信息操作完成时
        /// </summary>
        public delegate void GetAuthorizeInfoCompletedEventHandler(object sender, AsyncEventArgs e);

        /// <summary>
        /// 当获取授权用户的个人信息操作完成时发生
        /// </summary>
        public event GetUserInfoCompletedEventHandler GetUserInfoCompleted;

        /// <summary>
        /// 获取授权用户的个人信息操作完成时
        /// </summary>
        public delegate void GetUserInfoCompletedEventHandler(object sender, AsyncEventArgs e);

        /// <summary>
        /// 微博分享操作完成时发生
        /// </summary>
        public event ShareCompletedEventHandler ShareCompleted;

        /// <summary>
        /// 微博分享操作完成时
        /// </summary>
        /// <param name="isSuccess">微博分享操作是否成功</param>
        /// <param name="error">微博分享操作失败时返回的错误信息</param>
        public delegate void ShareCompletedEventHandler(bool isSuccess, ErrorBase error);

        /// <summary> 
        /// 解除授权操作完成时
        /// </summary>
        /// <param name="result">解除授权操作的结果</param>
        public delegate void RevokeAuthorizeCompletedEventHandler(RevokeAuthorizeResult result);

        /// <summary>
        /// 当解除授权操作完成时发生
        /// </summary>
        public event RevokeAuthorizeCompletedEventHandler RevokeAuthorizeCompleted;

        #region 字段
        /// <summary>
        /// The credentials and callback are unchecked settable strings, and nothing in this class
        /// reads them; they matter only to members that override the operations below.
        /// </summary>
        private string _ClientId;

        private string _ClientSecret;

        private string _CallbackUrl;

        /// <summary>
        /// The setter on the property is protected, so only this class and its subclasses can
        /// replace the current authorization; it stays null until one of them does.
        /// </summary>
        private AuthorizeInfo _AuthorizeInfo;

        #endregion 字段

        #region 属性
        /// <summary>
        /// 应用的client_id，请参考http://open.weibo.com/wiki/Oauth2/apply
        /// </summary>
        public string ClientId
        {
            get
            {
                return _ClientId;
            }
            set
            {
                _ClientId = value;
            }
        }

        /// <summary>
        /// 请参考http://open.weibo.com/wiki/Oauth2/access_token
        /// </summary>
        public string ClientSecret
        {
            get
            {
                return _ClientSecret;
            }
            set
            {
                _ClientSecret = value;
            }
        }

        /// <summary>
        /// 应用在http://open.weibo.com/wiki/Oauth2/account/highlightednav.inc.php?nav=API_OAUTH上的callback
        /// </summary>
        public string CallbackUrl
        {
            get
            {
                return _CallbackUrl;
            }
            set
            {
                _CallbackUrl = value;
            }
        }

        /// <summary>
        /// 获取当前授权用户的授权信息AuthorizeInfo
        /// </summary>
        public AuthorizeInfo AuthorizeInfo
        {
            get
            {
                return _AuthorizeInfo;
            }
            protected set
            {
                _AuthorizeInfo = value;
            }
        }

        #region 私有属性

        /// <summary>
        /// 微博API的Base Url
        /// </summary>
        protected virtual string BaseAPIUrl
        {
            // Like each URL property below, this returns an empty string and is read by nothing in
            // this class, so it only has an effect once a subclass overrides it and uses it in its
            // own operations.
            get { return string.Empty; }
        }

        /// <summary>
        /// 请求认证的Url
        /// </summary>
        protected virtual string AuthorizeUrl
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// 请求Token的Url
        /// </summary>
        protected virtual string GetAccessTokenUrl
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// 获取UserInfo的Url
        /// </summary>
        protected virtual string GetUserInfoUrl
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// 分享至微博的Url
        /// </summary>
        protected virtual string ShareUrl
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// 收回用户授权的url
        /// </summary>
        protected virtual string RevokeAuthorizeUrl
        {
            get { return string.Empty; }
        }
        #endregion 私有属性

        #endregion 属性

        #region 虚拟方法

        /// <summary>
        /// 获取当前微博社区的类型
        /// </summary>
        public virtual SocialType SocialType
        {
            // Callers can compare against SocialType.Base to recognise an instance whose class
            // does not override this property.
            get { return SocialType.Base; }
        }

        /// <summary>
        /// 获取请求授权的Url
        /// </summary>
        /// <returns>Url</returns>
        public virtual string GetRequestAuthorizeUrl()
        {
            // Returns an empty string rather than null, so string.IsNullOrEmpty is the check that
            // detects a client offering no authorize page.
            return string.Empty;
        }

        #region OAuth2.0

        /// <summary>
        /// 获取AccessToken
        /// </summary>
        /// <param name="code"></param>
        public virtual void GetAccessTokenAsync(string code)
        {
        }

        /// <summary>
        /// 用户账户及其网站的该应用聚合的解除授权按钮请求
        /// </summary>
        public virtual void RevokeAuthorizeAysnc()
        {
        }
        #endregion OAuth2.0

        #region APIs



        /// <summary>
        /// 分享文本微博
        /// </summary>
        /// <param name="text"></param>
        public virtual void ShareText(string text)
        {
        }

        /// <summary>
        /// 分享文本微博
        /// </summary>
        /// <param name="text"></param>
        /// <param name="imgdata">文件的byte[]形式</param>
        public virtual void ShareTextWithPicture(string text, Byte[] imgdata)
        {
        }

        #region 暂时不进行开发
        /// <summary>
        /// 分享带视频的文本微博
        /// </summary>
        /// <param name="text"></param>
        /// <param name="videourl"></param>
        public virtual void ShareTextWithVideo(string text, string videourl)
        {

        }

        /// <summary>
        /// 分享带音乐的文本微博
        /// </summary>
        /// <param name="text"></param>
        /// <param name="musicurl"></param>
        public virtual void ShareTextWithMusic(string text, string musicurl)
        {
        }
        #endregion 暂时不进行开发

        #region 获取用户接口       
        /// <summary>
        /// 获取用户信息
        /// </summary>
        /// <param name="info">授权信息，包含AccessToken（微博叫做"accesstoken"，人人叫做“access_token”）</param>
        public virtual void GetUserInfoAsync(AuthorizeInfo info)
        {
        }        
        #endregion 获取用户接口

        #endregion APIs

        #endregion 虚拟方法

        #region 事件处理
        /// <summary>
        /// 当获取授权信息操作完成时 调用
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnGetAuthorizeInfoCompleted(AsyncEventArgs e)
        {
            // The null check skips raising when nobody has subscribed. Handlers run synchronously
            // on whichever thread calls this method, with this client as the sender.
            if (GetAuthorizeInfoCompleted != null)
                GetAuthorizeInfoCompleted(this, e);
        }

        /// <summary>
        /// 当获取授权用户的个人信息操作完成时 调用
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnGetUserInfoCompleted(AsyncEventArgs e)
        {
            // Same pattern as the authorize event: if there are no subscribers nothing is called,
            // and the caller's AsyncEventArgs is passed through untouched.
            if (GetUserInfoCompleted != null)
                GetUserInfoCompleted(this, e);
        }

        /// <summary>
        /// 当微博分享操作完成时 调用
        /// </summary>
        /// <param name="isSuccess"></param>
        /// <param name="error"></param>
        protected virtual void OnShareCompleted(bool isSuccess, ErrorBase error)
        {
            // Unlike the two events above, share handlers receive no sender, only the success flag
            // and the error object exactly as the caller supplied them.
            if (ShareCompleted != null)
                ShareCompleted(isSuccess, error);
        }
        #endregion

        /// <summary>
        /// 当解除授权操作完成时 调用
        /// </summary>
        protected virtual void OnRevokeAuthorizeCompleted(RevokeAuthorizeResult result)
        {
            // Revoke handlers also receive no sender; the whole outcome travels in the single
            // RevokeAuthorizeResult argument, which is passed on as given, including null.
            if (RevokeAuthorizeCompleted != null)
                RevokeAuthorizeCompleted(result);
        }
    }
}
