using System.Windows;
using System.Windows.Controls;

namespace Ralbevel.ApplicationUtils
{
    /// <summary>
    /// The notifier window: a plain window that shows the page a notifier URL points to.
    /// </summary>
    class HtmlLight : Window
    {
        private readonly WebBrowser browser = new WebBrowser();

        public HtmlLight()
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Content = browser;
        }

        /// <summary>
        /// Opens the window and loads the page.
        /// </summary>
        public void Navigate(string url)
        {
            Show();
            browser.Navigate(url);
        }
    }
}
