/*
 * Tencent authorization data, adding OpenID, OpenKey and ClientId as JSON data members to what
 * AuthorizeInfo carries.
 */
using System.Runtime.Serialization;

namespace SuperSocialShare.Authorize
{
    [DataContract]
    public class TencentAuthorizeInfo: AuthorizeInfo
    {
        [DataMember]        
        public string OpenID { get; set; }
        [DataMember]        
        public string OpenKey { get; set; }
        [DataMember]        
        public string ClientId { get; set; }
    }

}
