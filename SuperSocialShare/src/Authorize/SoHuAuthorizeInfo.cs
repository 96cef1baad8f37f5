/*
 * SoHu token record. It adds nothing to AuthorizeInfo beyond its own type.
 */
using System.Runtime.Serialization;

namespace SuperSocialShare.Authorize
{
    [DataContract]
    public class SoHuAuthorizeInfo : AuthorizeInfo
    {
    }
}
