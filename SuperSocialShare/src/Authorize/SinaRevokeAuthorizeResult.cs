/*
 * Sina revoke result: IsSuccess is the deserialised result field itself, false when that field is
 * absent.
 */
using System.Runtime.Serialization;

namespace SuperSocialShare.Authorize
{
    [DataContract]
    public class SinaRevokeAuthorizeResult : RevokeAuthorizeResult
    {
        [DataMember]
        bool result { get; set; }
        public override bool IsSuccess
        {
            get { return result; }
        }
    }
}
