using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls; 
using Microsoft.Phone.Shell;
using SuperSocialShareTest.Resources;
using SuperSocialShare;
using SuperSocialShare.Clients;
using SuperSocialShare.Helper;

namespace SuperSocialShareTest
{
    /// <summary>
    /// The app's start. The pages share the chosen network, its client and the text to share
    /// through the static properties.
    /// </summary>
    public partial class App : Application
    {
        public static SocialType SocialType { get; set; }

        public static SocialClient CurrentClient { get; set; }

        public static string ShareText { get; set; }

        public App()
        {
            InitializeComponent();

            var rootFrame = new PhoneApplicationFrame();
            RootVisual = rootFrame;
            rootFrame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
        }
    }

    /// <summary>
    /// Exposes the app's string resources to XAML bindings; every instance shares one AppResources.
    /// </summary>
    public class LocalizedStrings
    {
        private static AppResources _localizedResources = new AppResources();

        public AppResources LocalizedResources { get { return _localizedResources; } }
    }
}
