/*
 * Runs one service's OAuth2 code flow and posts text or images. ProcessResponseDataOfAuthorize
 * saves an AuthorizeInfo with the client id, openid and openkey taken from the redirect, then
 * exchanges the code; the token reply, handled as state 0, is written into that saved info, so the
 * save must come first. Shares read ClientId, AccessToken and OpenID from the stored info, the
 * profile request from the info passed in, and both send them as request parameters with
 * format=json and oauth_version=2.a. requester_RequestCompleted checks each reply that arrives as
 * TencentError and raises the matching completion event.
 */
using System;
using System.Windows;
using SuperSocialShare.Authorize;
using SuperSocialShare.Error;
using SuperSocialShare.Helper;

namespace SuperSocialShare.Clients
{
	/// <summary>
	/// Tencent client. State 0 is the token exchange, state 3 the user info request built by
	/// GetUserInfoAsync; any other state is reported as a share.
	/// </summary>
	public class TencentClient : SocialClient
	{
        protected override string GetAccessTokenUrl
        {
            get { return "https://open.t.qq.com/cgi-bin/oauth2/access_token"; }
        }
		protected override string AuthorizeUrl
		{
			get { return "https://open.t.qq.com/cgi-bin/oauth2/authorize"; }
		}

		protected override string GetUserInfoUrl
		{
			get { return "https://open.t.qq.com/api/user/info"; }
		}

		protected override string UpdateStatusUrl
		{
			get { return "https://open.t.qq.com/api/t/add"; }
		}

        protected override string UploadImageUrl
        {
            get { return "https://open.t.qq.com/api/t/add_pic"; }
        }

        protected override string RevokeAuthorizeUrl
        {
            get { throw new NotImplementedException(); }
        }

        public override SocialType SocialType
        {
            get { return SocialType.Tencent; }
        }


        /// <summary>
        /// Requests a code grant with wap=2; ProcessResponseDataOfAuthorize later reads code,
        /// openid and openkey from the redirect to CallbackUrl.
        /// </summary>
        internal override string GetRequestAuthorizeUrl()
        {
            var dict = new System.Collections.Generic.Dictionary<string, object>() 
                {
                    {"client_id", base.ClientId},
                    {"response_type","code"},
                    {"redirect_uri", base.CallbackUrl},
                    {"wap","2"}
                };
            return Utility.BuildQueryString(this.AuthorizeUrl, dict);
        }

        /// <summary>
        /// Each field is the text after its key= up to the next &amp; or the end, e.g.
        /// code=9f&amp;openid=AB&amp;openkey=CD gives 9f, AB and CD. The exchange then goes out as
        /// a GET under state 0.
        /// </summary>
        internal override void ProcessResponseDataOfAuthorize(string data)
        {
            string code = Utility.GetRegexContent(@"(?<=code=)[^&]*", data);
            TencentAuthorizeInfo authorizeInfo = new TencentAuthorizeInfo()
            {
                ClientId = base.ClientId,
                OpenID = Utility.GetRegexContent(@"(?<=openid=)[^&]*", data),
                OpenKey = Utility.GetRegexContent(@"(?<=openkey=)[^&]*", data)
            };
            // Saved before the exchange starts, because the state 0 handler writes the token into
            // this stored object and leaves Result null if none is found.
            AuthorizeManager.Save(authorizeInfo, this.SocialType);

            HttpWebRequester requester = new HttpWebRequester();
            requester.Parameters.Add(new RequestParameter("code", code));
            requester.Parameters.Add(new RequestParameter("client_id", ClientId));
            requester.Parameters.Add(new RequestParameter("client_secret", ClientSecret));
            requester.Parameters.Add(new RequestParameter("redirect_uri", base.CallbackUrl));
            requester.Parameters.Add(new RequestParameter("grant_type", "authorization_code"));
            requester.RequestCompleted += new RequestCompletedEventHandler(requester_RequestCompleted);
            requester.BeginRequest(this.GetAccessTokenUrl, 0, HttpMethod.GET);

        }

        /// <summary>
        /// Only a TencentAuthorizeInfo is queried and any other type sends nothing; the reply comes
        /// back under state 3 and is raised through OnGetUserInfoCompleted with the UserInfo alone
        /// as Result, leaving the stored info untouched.
        /// </summary>
        protected override void GetUserInfoAsync(AuthorizeInfo info)
        {
            TencentAuthorizeInfo tencentInfo = info as TencentAuthorizeInfo;
            if (tencentInfo != null)
            {
                HttpWebRequester requester = new HttpWebRequester();
                requester.Parameters.Add(new RequestParameter("format", "json"));
                requester.Parameters.Add(new RequestParameter("oauth_consumer_key", ClientId));
                requester.Parameters.Add(new RequestParameter("access_token", tencentInfo.AccessToken));
                requester.Parameters.Add(new RequestParameter("openid", tencentInfo.OpenID));
                requester.Parameters.Add(new RequestParameter("oauth_version", "2.a"));
                requester.RequestCompleted += new RequestCompletedEventHandler(requester_RequestCompleted);
                requester.BeginRequest(this.GetUserInfoUrl, 3, HttpMethod.GET);
            }
        }

        public override void RevokeAuthorizeAysnc()
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// Posts the URL-encoded content in a form-encoded body together with the stored
        /// credentials, scope=all and an empty clientip; state 1 makes the reply a share result.
        /// Nothing is sent when no TencentAuthorizeInfo is stored.
        /// </summary>
        public override void ShareText(string content)
        {
           
                TencentAuthorizeInfo info = AuthorizeManager.GetAuthorizeInfo(this.SocialType) as TencentAuthorizeInfo;
                if (info != null)
                {
                    HttpWebRequester requester = new HttpWebRequester();
                    requester.PostContentType = ContentType.APPLICATION_X_WWW_FORM_URLENCODED;
                    requester.Parameters.Add(new RequestParameter("format", "json"));
                    requester.Parameters.Add(new RequestParameter("content", System.Net.WebUtility.UrlEncode(content)));
                    requester.Parameters.Add(new RequestParameter("clientip", string.Empty));
                    requester.Parameters.Add(new RequestParameter("oauth_consumer_key", info.ClientId));
                    requester.Parameters.Add(new RequestParameter("access_token", info.AccessToken));
                    requester.Parameters.Add(new RequestParameter("openid", info.OpenID));
                    requester.Parameters.Add(new RequestParameter("oauth_version", "2.a"));
                    requester.Parameters.Add(new RequestParameter("scope", "all"));
                    requester.RequestCompleted += new RequestCompletedEventHandler(requester_RequestCompleted);
                    requester.BeginRequest(this.UpdateStatusUrl, 1, HttpMethod.POST);
                }
        }

        /// <summary>
        /// Sends the same credentials, the content as given and the image bytes as pic in multipart
        /// form data to the picture endpoint, also under state 1.
        /// </summary>
        public override void ShareTextWithImage(string content, byte[] imgdata)
        {
                TencentAuthorizeInfo info = AuthorizeManager.GetAuthorizeInfo(this.SocialType) as TencentAuthorizeInfo;
                if (info != null)
                {
                    HttpWebRequester requester = new HttpWebRequester();
                    requester.PostContentType = ContentType.MULTIPART_FORM_DATA;
                    requester.Parameters.Add(new RequestParameter("oauth_consumer_key", info.ClientId));
                    requester.Parameters.Add(new RequestParameter("access_token", info.AccessToken));
                    requester.Parameters.Add(new RequestParameter("openid", info.OpenID));
                    requester.Parameters.Add(new RequestParameter("oauth_version", "2.a"));
                    requester.Parameters.Add(new RequestParameter("scope", "all"));
                    requester.Parameters.Add(new RequestParameter("format", "json"));
                    requester.Parameters.Add(new RequestParameter("content", content));
                    requester.Parameters.Add(new RequestParameter("pic", imgdata));
                    requester.RequestCompleted += new RequestCompletedEventHandler(requester_RequestCompleted);
                    requester.BeginRequest(this.UploadImageUrl, 1, HttpMethod.POST);
                }
        }


        /// <summary>
        /// Each reply that arrives is first read as TencentError, whose ErrorCode is the errcode
        /// field; only a nonzero value sets Error, and a null read counts as success. A null
        /// UserData converts to 0 and is handled as the token reply.
        /// </summary>
        private void requester_RequestCompleted(RequestCompletedEventArgs e)
        {
            AsyncEventArgs asyncEventArgs = new AsyncEventArgs();
            int state = Convert.ToInt32(e.UserData);
            if (e.Error == null)
            {
                TencentError error = JsonConverter.GetObjectFromJsonString<TencentError>(e.Result);
                if (error != null && error.ErrorCode != 0)
                {
                    asyncEventArgs.Error = error;
                }
                switch (state)
                {
                    // The token reply is read with regexes as key=value pairs, e.g.
                    // access_token=T1&expires_in=600&nick=A%20B gives T1, 600 and, after URL
                    // decoding, the user name A B. These go into the stored info, which becomes
                    // Result, and the event fires even when Error is set.
                    case 0:
                        {
                            TencentAuthorizeInfo info = AuthorizeManager.GetAuthorizeInfo(this.SocialType) as TencentAuthorizeInfo;
                            if (info != null)
                            {
                                UserInfo userInfo = new UserInfo();
                                userInfo.Fill(e.Result, this.SocialType);
                                info.UserInfo = userInfo;
                                info.AccessToken = Utility.GetRegexContent("(?<=access_token=)[^&]*", e.Result);
                                // With no expires_in in the reply, Convert.ToInt32(null) gives 0.
                                info.Expires = Convert.ToInt32(Utility.GetRegexContent("(?<=expires_in=)[^&]*", e.Result));
                                info.UserInfo = new UserInfo() { UserName = System.Net.WebUtility.UrlDecode(Utility.GetRegexContent(@"(?<=nick=)[^&]*", e.Result)) };
                                asyncEventArgs.Result = info;
                            }

                            this.OnGetAuthorizeInfoCompleted(asyncEventArgs);
                        }
                        break;
                    // Reports the profile on its own; Result is the filled UserInfo even when a
                    // service error was found.
                    case 3:
                        {
                            UserInfo userInfo = new UserInfo();
                            userInfo.Fill(e.Result, this.SocialType);
                            asyncEventArgs.Result = userInfo;
                            this.OnGetUserInfoCompleted(asyncEventArgs);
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
                // Transport failures keep the same routing, state 0 to the authorize flow, 3 to
                // the profile request and anything else to a share, each with the exception's
                // HResult and Message as the error.
                asyncEventArgs.Error = new ErrorBase(e.Error);
                switch (state)
                {
                    case 0:
                        {
                            this.OnGetAuthorizeInfoCompleted(asyncEventArgs);
                        } break;
                    case 3:
                        {
                            this.OnGetUserInfoCompleted(asyncEventArgs);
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
