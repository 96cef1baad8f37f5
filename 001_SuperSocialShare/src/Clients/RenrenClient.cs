using System.Windows;
using System.Security.Cryptography;

namespace SuperSocialShare.Clients
{
    /// <summary>
    /// 接入人人的API还是很困难的，需要提供许多参数。
    /// 如果要使用web方式的SDK接入（理论上帮助高的SDK），还需要取得一些Post请求头，来保证访问不被拒绝。
    /// 如果使用客户端方式的SDK接入（类似于我们现在做的SDK），则官方并没有提供许多描述（貌似有天资源里有但是我文档都找不到了），而且对请求参数有更高的要求（比如api_key, client_id, format, v必选，另外几个）
    /// 弃用
    /// </summary>
    public class RenrenClient:SocialClient
    {
        /// <summary>
        /// This class overrides nothing, so every URL and operation comes from SocialClient
        /// unchanged.
        /// </summary>
        public RenrenClient()
        {

        }
    }
}
