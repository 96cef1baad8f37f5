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

        [Fact]
        public void A_used_code_gets_an_error_and_nothing_is_stored()
        {
            var landing = PhoneBrowser.Navigate(CreateClient(SocialType.Sina).GetRequestAuthorizeUrl());
            Assert.Null(SignIn(CreateClient(SocialType.Sina), landing).Error);
            AuthorizeManager.DeleteAuthorizeInfo(SocialType.Sina);

            var e = SignIn(CreateClient(SocialType.Sina), landing);

            Assert.NotEqual(0, e.Error.ErrorCode);
            Assert.Null(AuthorizeManager.GetAuthorizeInfo(SocialType.Sina));
        }
    }
}
