using Xamarin.Forms;

using Xamarin.Forms.Xaml;

namespace ObdaZa
{
    public partial class App : Application
    {
        /// <summary>
        /// These stay 0 until assigned, so code reading them must handle zero.
        /// </summary>
        public static double DisplayScreenWidth;
        public static double DisplayScreenHeight;
        public static double DisplayScaleFactor;

        public App()
        {
            InitializeComponent();

            // The NavigationPage wrapper gives the app a navigation stack to push pages onto.
            MainPage = new NavigationPage(new MainPage());
        }

        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
