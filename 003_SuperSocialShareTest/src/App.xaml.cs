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
    /// Exposes the app's string resources to XAML bindings; every instance shares one AppResources.
    /// </summary>
    public class LocalizedStrings
    {
        private static AppResources _localizedResources = new AppResources();

        public AppResources LocalizedResources { get { return _localizedResources; } }
    }
}
