/*
 * Tests sign-in for each network through the helpers inherited from NetworkTest. One test checks
 * that a successful sign-in returns an AuthorizeInfo with an active token and the account's name,
 * and leaves the stored authorization valid. The other reuses one landing page's code twice and
 * checks that the second exchange fails with invalid_grant.
 */
using SuperSocialShare.Authorize;
using SuperSocialShare.Helper;
using SuperSocialShare.Stubs;
using Xunit;

namespace SuperSocialShare.Tests
{
    public class SignInTests : NetworkTest
    {
        [Theory]
        [MemberData(nameof(Networks))]
        public void Sign_in_yields_the_issued_token_and_the_account_name(SocialType type)
        {
            var e = SignIn(CreateClient(type));

            Assert.Null(e.Error);
            var info = Assert.IsAssignableFrom<AuthorizeInfo>(e.Result);
            Assert.True(StandIn.IsTokenActive(info.AccessToken));
            Assert.Equal(Account, info.UserInfo.UserName);
            Assert.True(AuthorizeManager.IsAuthorizeValid(type));
        }

        // Renren answers a used code in OAuth's shape, with no numeric code.
        [Theory]
        [InlineData(SocialType.Sina)]
        [InlineData(SocialType.Renren)]
        public void A_used_code_gets_an_error_and_nothing_is_stored(SocialType type)
        {
            var landing = PhoneBrowser.Navigate(CreateClient(type).GetRequestAuthorizeUrl());
            Assert.Null(SignIn(CreateClient(type), landing).Error);
            // Clearing the stored info after the first sign-in lets the final null check show that
            // the failed second attempt stored nothing.
            AuthorizeManager.DeleteAuthorizeInfo(type);

            var e = SignIn(CreateClient(type), landing);

            Assert.Equal("invalid_grant", e.Error.Message);
            Assert.Null(AuthorizeManager.GetAuthorizeInfo(type));
        }
    }
}
