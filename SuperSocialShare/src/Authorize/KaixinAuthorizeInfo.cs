/*
 * Kaixin's token record. Its overrides only redeclare the base properties as DataMembers, and
 * KaixinClient fills them from the redirect string.
 */
using System.Runtime.Serialization;

namespace SuperSocialShare.Authorize
{
    [DataContract]
    public class KaixinAuthorizeInfo : AuthorizeInfo
    {
        [DataMember]
        public override string AccessToken { get; set; }
        [DataMember]
        public override int Expires { get; set; }
        [DataMember]
        public override string UserID { get; set; }
    }
}
