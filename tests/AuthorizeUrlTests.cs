/*
 * Checks that SinaClient builds its sign-in address with client_id and redirect_uri
 * percent-escaped (a space as %20, and the callback's ':', '/', '?' and '=' escaped as well) and
 * with no client secret in it.
 */
using SuperSocialShare.Clients;
using Xunit;

namespace SuperSocialShare.Tests
{
    public class AuthorizeUrlTests
    {
        [Fact]
        public void Sign_in_address_escapes_redirect_uri_and_leaves_the_secret_out()
        {
            var client = new SinaClient { ClientId = "app key", ClientSecret = "app secret", CallbackUrl = "http://localhost/cb?x=1" };

            Assert.Equal("https://open.weibo.cn/oauth2/authorize?client_id=app%20key&display=mobile&response_type=code"
                         + "&redirect_uri=http%3A%2F%2Flocalhost%2Fcb%3Fx%3D1",
                         client.GetRequestAuthorizeUrl());
        }
    }
}
