/*
 * Loads the app's XAML resources, then shows a new MainPage as root.
 */
namespace Midify
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            MainPage = new MainPage();
        }
    }
}
