/*
 * Base for each network client. Subclasses supply endpoint addresses, SocialType, and the
 * authorize, share and revoke steps, and they report results only through the events raised by the
 * On... helpers. The flow is GetRequestAuthorizeUrl, then ProcessResponseDataOfAuthorize with the
 * redirect data, then GetAuthorizeInfoCompleted. ClientId, ClientSecret and CallbackUrl must be
 * set first, because the subclasses put them into those requests.
 */
using SuperSocialShare.Authorize;

namespace SuperSocialShare.Clients
{
    public abstract class SocialClient
    {
        public delegate void GetAuthorizeInfoCompletedEventHandler(object sender, AsyncEventArgs e);
        public delegate void RevokeAuthorizeCompletedEventHandler(RevokeAuthorizeResult result);
        public delegate void ShareCompletedEventHandler(object sender, AsyncEventArgs e);
        public delegate void GetUserInfoCompletedEventHandler(object sender, AsyncEventArgs e);


        public event GetAuthorizeInfoCompletedEventHandler GetAuthorizeInfoCompleted;
        public event GetUserInfoCompletedEventHandler GetUserInfoCompleted;
        public event ShareCompletedEventHandler ShareCompleted;
        public event RevokeAuthorizeCompletedEventHandler RevokeAuthorizeCompleted;

        /// <summary>
        /// Subclasses throw NotSupportedException from addresses their flow does not use, so read
        /// these only where the subclass itself does.
        /// </summary>
        protected abstract string AuthorizeUrl { get; }
        protected abstract string GetAccessTokenUrl { get; }
        protected abstract string GetUserInfoUrl { get; }
        protected abstract string UpdateStatusUrl { get; }
        protected abstract string UploadImageUrl { get; }
        protected abstract string RevokeAuthorizeUrl { get; }

        public abstract SocialType SocialType { get; }

        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string CallbackUrl { get; set; }

        internal abstract string GetRequestAuthorizeUrl();
        internal abstract void ProcessResponseDataOfAuthorize(string data);

        public abstract void ShareText(string text);
        public abstract void ShareTextWithImage(string text, byte[] imgdata);
        public abstract void RevokeAuthorizeAysnc();

        /// <summary>
        /// The default does nothing, and RenrenClient's code-based flow overrides it.
        /// </summary>
        protected virtual void GetAccessTokenAsync(string code) { }
        protected abstract void GetUserInfoAsync(AuthorizeInfo info);

        /// <summary>
        /// Each On... helper raises its event only if a handler is attached; with none, the result
        /// is dropped silently.
        /// </summary>
        protected virtual void OnGetAuthorizeInfoCompleted(AsyncEventArgs e)
        {
            if (GetAuthorizeInfoCompleted != null)
            {
                GetAuthorizeInfoCompleted(this, e);
            }
        }
        protected virtual void OnGetUserInfoCompleted(AsyncEventArgs e)
        {
            if (GetUserInfoCompleted != null)
            {
                GetUserInfoCompleted(this, e);
            }
        }
        protected virtual void OnShareCompleted(AsyncEventArgs e)
        {
            if (ShareCompleted != null)
            {
                ShareCompleted(this, e);
            }
        }
        protected virtual void OnRevokeAuthorizeCompleted(RevokeAuthorizeResult result)
        {
            if (RevokeAuthorizeCompleted != null)
            {
                RevokeAuthorizeCompleted(result);
            }
        }
    }
}
