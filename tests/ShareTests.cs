using System.Threading;
using System.Threading.Tasks;
using SuperSocialShare.Authorize;
using SuperSocialShare.Clients;
using SuperSocialShare.Error;
using SuperSocialShare.Helper;
using Xunit;

namespace SuperSocialShare.Tests
{
    public class ShareTests : NetworkTest
    {
        /// <summary>
        /// The Chinese characters, spaces, '&amp;' and '+' each come out changed if the text is
        /// URL-decoded once too often or too rarely. For example, a '+' that is decoded an extra
        /// time turns into a space.
        /// </summary>
        private const string Text = "你好 world & more + 1";
        private static readonly byte[] Jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x10, 0x4A, 0x46, 0x49, 0x46, 0x0D, 0x0A };
        private static readonly byte[] Png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0x00, 0x0A };

        [Theory]
        [MemberData(nameof(Networks))]
        public void Share_text(SocialType type)
        {
            var client = CreateClient(type);
            SignIn(client);

            var e = Share(client, c => c.ShareText(Text));

            Assert.Null(e.Error);
            var post = Assert.Single(StandIn.Posts);
            // Comparing the three fields as one tuple means a failure shows all of them at once.
            Assert.Equal((type, Account, Text), (post.Network, post.Account, post.Text));
        }

        [Theory]
        [InlineData(SocialType.Sina, "png")]
        [InlineData(SocialType.Tencent, "jpg")]
        [InlineData(SocialType.Renren, "png")]
        [InlineData(SocialType.KaiXin, "jpg")]
        [InlineData(SocialType.SoHu, "png")]
        [InlineData(SocialType.NetEase, "jpg")]
        public void Share_text_with_a_picture(SocialType type, string kind)
        {
            var picture = kind == "png" ? Png : Jpeg;
            var client = CreateClient(type);
            SignIn(client);

            var e = Share(client, c => c.ShareTextWithImage(Text, picture));

            Assert.Null(e.Error);
            var post = Assert.Single(StandIn.Posts);
            var kept = post.Picture;
            if (type == SocialType.NetEase)
            {
                // NetEase uploads the picture first, and the status carries its address.
                Assert.StartsWith(Text, post.Text);
                kept = StandIn.PictureAt(post.Text.Substring(Text.Length));
            }
            else
            {
                Assert.Equal(Text, post.Text);
            }
            Assert.Equal(picture, kept.Data);
            Assert.Equal("shareimg." + kind, kept.FileName);
        }

        [Fact]
        public void A_picture_too_short_to_name_reaches_ShareCompleted_with_an_error()
        {
            var client = CreateClient(SocialType.Sina);
            SignIn(client);

            // Only two bytes of picture data are sent, so the share must end in an error rather
            // than a post.
            var e = Share(client, c => c.ShareTextWithImage(Text, new byte[] { 0xFF, 0xD8 }));

            Assert.NotNull(e.Error);
            Assert.Empty(StandIn.Posts);
        }

        [Fact]
        public void Sina_revoke_ends_the_token_and_drops_the_stored_authorization()
        {
            var client = CreateClient(SocialType.Sina);
            var token = ((AuthorizeInfo)SignIn(client).Result).AccessToken;
            var done = new TaskCompletionSource<RevokeAuthorizeResult>();
            client.RevokeAuthorizeCompleted += result => done.TrySetResult(result);

            client.RevokeAuthorizeAysnc();

            Assert.True(Wait(done).IsSuccess);
            Assert.False(StandIn.IsTokenActive(token));
            Assert.Null(AuthorizeManager.GetAuthorizeInfo(SocialType.Sina));
        }

        [Theory]
        [InlineData(SocialType.Sina, 21332, false)]
        [InlineData(SocialType.Tencent, 36, false)]
        [InlineData(SocialType.SoHu, 40101, false)]
        [InlineData(SocialType.NetEase, 401, true)]
        public void A_refused_token_reaches_ShareCompleted_with_the_network_error_code(SocialType type, int code, bool picture)
        {
            AuthorizeInfo unknown = type == SocialType.Sina ? new SinaAuthorizeInfo { access_token = "unknown", expires_in = 60 }
                : type == SocialType.Tencent ? new TencentAuthorizeInfo { AccessToken = "unknown", OpenID = "unknown", ClientId = "app-key" }
                : type == SocialType.SoHu ? new SoHuAuthorizeInfo { AccessToken = "unknown" }
                : (AuthorizeInfo)new NetEaseAuthorizeInfo { AccessToken = "unknown" };
            AuthorizeManager.Save(unknown, type);

            // NetEase is sent a picture, so its refusal comes from the upload path it calls before
            // posting the status.
            var e = Share(CreateClient(type), c => { if (picture) c.ShareTextWithImage(Text, Jpeg); else c.ShareText(Text); });

            Assert.Equal(code, e.Error.ErrorCode);
            Assert.Empty(StandIn.Posts);
        }

        [Fact]
        public void A_share_with_nothing_listening_reaches_ShareCompleted_with_the_transport_error()
        {
            var client = CreateClient(SocialType.NetEase);
            SignIn(client);
            StandIn.Dispose();

            var e = Share(client, c => c.ShareText(Text));

            // IsType requires exactly ErrorBase, not a type derived from it.
            Assert.IsType<ErrorBase>(e.Error);
            Assert.NotEmpty(e.Error.Message);
        }

        [Fact]
        public void Stored_authorization_is_valid_only_while_its_lifetime_lasts()
        {
            Assert.False(AuthorizeManager.IsAuthorizeValid(SocialType.KaiXin));
            AuthorizeManager.Save(new KaixinAuthorizeInfo { AccessToken = "token", Expires = 1 }, SocialType.KaiXin);
            Assert.True(AuthorizeManager.IsAuthorizeValid(SocialType.KaiXin));

            // The 1100 ms sleep has to outlast the lifetime that Expires = 1 gives the saved
            // authorization, counted from the Save call.
            Thread.Sleep(1100);

            Assert.False(AuthorizeManager.IsAuthorizeValid(SocialType.KaiXin));
        }
    }
}
