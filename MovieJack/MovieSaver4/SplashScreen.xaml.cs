/*
 * Splash window that loads its XAML and then shows the launch image, which is read through a pack
 * URI from the MovieJack assembly's resources.
 */
using System;
using System.Windows;


namespace MovieSaver4
{
    /// <summary>
    /// Interaktionslogik für SplashScreen.xaml
    /// </summary>
    public partial class wndSplashScreen : Window
    {
        public wndSplashScreen()
        {
            InitializeComponent();
            imgSplash.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/MovieJack;component/Resources/launch.jpg"));
        }
    }
}
