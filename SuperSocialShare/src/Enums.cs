/*
 * Enumerations shared across the library: image formats, HTTP methods and supported social
 * platforms.
 */
namespace SuperSocialShare
{
    internal enum ImageType { JPEG, GIF, PNG, BMP, Unkown }

    public enum RequestMethod { Get, Post }

    public enum SocialType { Base, Tencent, Sina, Renren, KaiXin, SoHu, NetEase }
}
