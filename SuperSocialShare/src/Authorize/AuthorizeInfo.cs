/*
 * Holds one network's access token, its lifetime, user ID and fetched UserInfo. The DataContract
 * attributes let it be serialized, including the internal AuthorizeDate.
 */
using System;
using System.Runtime.Serialization;

using SuperSocialShare.Helper;


namespace SuperSocialShare.Authorize
{
    [DataContract]
    public class AuthorizeInfo
    {
        [DataMember]
        public virtual string AccessToken { get; set; }
        [DataMember]
        public virtual int Expires { get; set; }
        [DataMember]
        public virtual string UserID { get; set; }

        [DataMember]
        public UserInfo UserInfo { get; set; }

        [DataMember]
        internal DateTime AuthorizeDate { get; set; }
    }
}
