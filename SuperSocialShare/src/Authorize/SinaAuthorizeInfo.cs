/*
 * Holds the JSON fields of a Sina authorization response and exposes them unchanged through the
 * AuthorizeInfo overrides; expires_in becomes Expires, which AuthorizeManager compares with the
 * seconds elapsed since authorizing.
 */
using System.Runtime.Serialization;


namespace SuperSocialShare.Authorize
{
    [DataContract]
    public class SinaAuthorizeInfo : AuthorizeInfo
    {
        [DataMember]
        internal string access_token { get; set; }
        [DataMember]
        internal int expires_in { get; set; }
        [DataMember]
        internal string uid { get; set; }

        public override string AccessToken
        {
            get
            {
                return access_token;
            }
        }
        public override int Expires
        {
            get
            {
                return expires_in;
            }
        }
        public override string UserID
        {
            get
            {
                return uid;
            }
        }
    }
}
