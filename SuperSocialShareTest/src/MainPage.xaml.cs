/*
 * Lets the user pick a network, with one button each, and records the choice and a new client for
 * it in App's static properties. It then routes to sharing or to authorization. The Button_Click
 * handlers only forward a SocialType to process, which does all the work.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using Microsoft.Phone.Controls;
using System.Windows.Navigation;

using SuperSocialShare.Clients;
using SuperSocialShare.Helper;
using SuperSocialShare;

namespace SuperSocialShareTest
{
    public partial class MainPage : PhoneApplicationPage
    {
        public MainPage()
        {
            InitializeComponent();            
        }


        /// <summary>
        /// Renren
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            process(SocialType.Renren);
        }

        /// <summary>
        /// QQ
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            process(SocialType.Tencent);
        }

        /// <summary>
        /// Sina
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            process(SocialType.Sina);
        }

        /// <summary>
        /// Kaixin
        /// </summary>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            process(SocialType.KaiXin);
        }

        /// <summary>
        /// SOHU
        /// </summary>
        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            process(SocialType.SoHu);
        }

        /// <summary>
        /// NetEase
        /// </summary>
        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            process(SocialType.NetEase);
        }

        /// <summary>
        /// Sets App.SocialType and App.CurrentClient before navigating, because AuthorizePage and
        /// SharePage both read them in their constructors.
        /// </summary>
        private void process(SocialType type)
        {
            App.SocialType = type;

            // A new client is created on every tap and replaces the previous one; a SocialType
            // without a case keeps whatever client was stored before.
            switch (type)
            {
                case SocialType.KaiXin:
                    App.CurrentClient = new KaixinClient();
                    break;
                case SocialType.NetEase:
                    App.CurrentClient = new NetEaseClient();
                    break;
                case SocialType.Renren:
                    App.CurrentClient = new RenrenClient();
                    break;
                case SocialType.Sina:
                    App.CurrentClient = new SinaClient();
                    break;
                case SocialType.SoHu:
                    App.CurrentClient = new SoHuClient();
                    break;
                case SocialType.Tencent:
                    App.CurrentClient = new TencentClient();
                    break;
            }

            // If AuthorizeManager reports a still-valid authorization for this network, the
            // authorization page is skipped; otherwise AuthorizePage sets credentials and
            // authorizes first.
            if (AuthorizeManager.IsAuthorizeValid(type))
            {
                this.NavigationService.Navigate(new Uri("/SharePage.xaml", UriKind.Relative));
            }
            else
                this.NavigationService.Navigate(new Uri("/AuthorizePage.xaml", UriKind.Relative));
        }
    }
}
