/*
 * NetEase token record. It is the same as AuthorizeInfo but is its own type for casts.
 */
using System.Runtime.Serialization;

namespace SuperSocialShare.Authorize
{
    [DataContract]
    public class NetEaseAuthorizeInfo : AuthorizeInfo
    {

    }
}
