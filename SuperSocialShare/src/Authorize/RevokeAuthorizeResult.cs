/*
 * Result of revoking an authorization, read from JSON; the Tencent form reports success only when
 * its deserialised ret field is 0.
 */
using System.Runtime.Serialization;

namespace  SuperSocialShare.Authorize
{
    [DataContract]
    public class RevokeAuthorizeResult
    {
        public virtual bool IsSuccess { get; set; }
    }
    [DataContract]
    public class TencentRevokeAuthorizeResult : RevokeAuthorizeResult
    {
        [DataMember]
        int ret { get; set; }
        public override bool IsSuccess
        {
            get { return ret == 0; }
        }
    }
}
