using System;
using System.Threading.Tasks;
using SuperSocialShare.Authorize;
using SuperSocialShare.Clients;
using SuperSocialShare.Helper;
using SuperSocialShare.Stubs;
using Xunit;

// The tests share the stored authorization and the stand-in's hosts.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SuperSocialShare.Tests
{
    /// <summary>
    /// Joins the clients as the test app and AuthorizeControl do, against a new stand-in and an
    /// empty store.
    /// </summary>
    public abstract class NetworkTest : IDisposable
    {
        protected const string Account = "张伟 Wei";
        protected readonly NetworkStandIn StandIn = new NetworkStandIn();

        public static TheoryData<SocialType> Networks = new TheoryData<SocialType>
        {
            SocialType.Sina, SocialType.Tencent, SocialType.Renren, SocialType.KaiXin, SocialType.SoHu, SocialType.NetEase
        };

        protected NetworkTest()
        {
            StandIn.RegisterApp("app-key", "app-secret");
            StandIn.ApprovedAccount = Account;
            foreach (SocialType type in Networks)
            {
                AuthorizeManager.DeleteAuthorizeInfo(type);
            }
        }

        public void Dispose()
        {
            StandIn.Dispose();
        }

        /// <summary>
        /// As MainPage picks the client and AuthorizePage gives it the app's credentials.
        /// </summary>
        protected static SocialClient CreateClient(SocialType type)
        {
            SocialClient client = null;
            switch (type)
            {
                case SocialType.Sina: client = new SinaClient(); break;
                case SocialType.Tencent: client = new TencentClient(); break;
                case SocialType.Renren: client = new RenrenClient(); break;
                case SocialType.KaiXin: client = new KaixinClient(); break;
                case SocialType.SoHu: client = new SoHuClient(); break;
                case SocialType.NetEase: client = new NetEaseClient(); break;
            }
            client.ClientId = "app-key";
            client.ClientSecret = "app-secret";
            client.CallbackUrl = "http://localhost/callback";
            return client;
        }

        /// <summary>
        /// As AuthorizeControl: the landing address of the sign-in page goes to the client, and a
        /// result without error is stored.
        /// </summary>
        protected static AsyncEventArgs SignIn(SocialClient client, string landing = null)
        {
            var done = new TaskCompletionSource<AsyncEventArgs>();
            client.GetAuthorizeInfoCompleted += (sender, e) =>
            {
                if (e.Error == null)
                {
                    AuthorizeManager.Save(e.Result as AuthorizeInfo, client.SocialType);
                }
                done.TrySetResult(e);
            };
            client.ProcessResponseDataOfAuthorize(landing ?? PhoneBrowser.Navigate(client.GetRequestAuthorizeUrl()));
            return Wait(done);
        }

        protected static AsyncEventArgs Share(SocialClient client, Action<SocialClient> share)
        {
            var done = new TaskCompletionSource<AsyncEventArgs>();
            client.ShareCompleted += (sender, e) => done.TrySetResult(e);
            share(client);
            return Wait(done);
        }

        protected static T Wait<T>(TaskCompletionSource<T> done)
        {
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(10)), "The client raised no completion event.");
            return done.Task.Result;
        }
    }
}
