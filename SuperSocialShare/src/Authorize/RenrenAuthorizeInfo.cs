/*
 * Renren token record read from the token endpoint's JSON. The access_token and expires_in members
 * are named after that reply's fields so deserializing fills them, and AccessToken and Expires
 * return them instead of the base values.
 */
using System.Runtime.Serialization;

using SuperSocialShare.Helper;


namespace SuperSocialShare.Authorize
{
    [DataContract]
    public class RenrenAuthorizeInfo : AuthorizeInfo
    {
        [DataMember]
        internal string access_token { get; set; }
        [DataMember]
        internal int expires_in { get; set; }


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
    }
}
