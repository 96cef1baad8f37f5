using System.Security.Cryptography;
using System.Runtime.Serialization.Json;
using System.Windows.Resources;
using System.Windows;

namespace SuperSocialShare
{
    /// <summary>Specifies the available HTTP methods used when executing an HTTP method.
    /// </summary>
    public enum RequestMethod
    { 
        /// <summary>Specifies that a HTTP GET method be performed.
        /// </summary>
        Get,

        /// <summary>Specifies that a HTTP POST method be performed. This is equivalent to a form with a POST action where the form is submitted and the results are returned.
        /// </summary>
        Post
    }

    /// <summary>
    /// Sign-in grant kinds, named after the OAuth 2.0 grant types.
    /// </summary>
    internal enum GrantType
    { 
        AuthorizationCode,
        Password,
        RefreshToken,
    }

    /// <summary>
    /// Request body encodings. Only the multipart form needs a boundary from GetBoundary.
    /// </summary>
    internal enum ContentType 
    { 
        APPLICATION_X_WWW_FORM_URLENCODED,
        MULTIPART_FORM_DATA
    }

    public enum ResponseType
    { 
        Code,
        Token
    }

    public enum SocialType
    {
        Base,
        Tencent,
        Sina,
        Renren,
        KaiXin
    }
}
