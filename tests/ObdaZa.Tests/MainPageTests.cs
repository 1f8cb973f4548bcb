using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObdaZa.Tests
{
    // Starts the app as the phone does, against the stand-in server, and taps through it as a user would.
    public class Phone
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, and the bound address is read back from Urls.
        /// </summary>
        static readonly string server = AgH2OServer.Start("--urls", "http://127.0.0.1:0").Urls.First();

        protected static App Start(string api = "/api/")
        {
            Forms.Init(Device.Android);
            App.DisplayScreenWidth = 720;
            App.DisplayScreenHeight = 1280;
            App.DisplayScaleFactor = 2;
            Core.ApiUrl = server + api;
            // Stops any listening left over from an earlier test before the new App starts.
            Plugin.Geolocator.CrossGeolocator.Current.StopListeningAsync();
            var app = new App();
            Forms.LoadApplication(app);
            return app;
        }

        protected static Page Top
        {
            get
            {
                var page = Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() ?? Application.Current.MainPage;
                // A page inside a NavigationPage is reported as its root page, so tests see
                // MainPage rather than the wrapper.
                return (page as NavigationPage)?.RootPage ?? page;
            }
        }

        protected static T Find<T>(string name) => Top.FindByName<T>(name);

        /// <summary>
        /// Pre-order walk: the element first, then each logical child's subtree.
        /// </summary>
        protected static IEnumerable<Element> All(Element element) => element.LogicalChildren.SelectMany(All).Prepend(element);

        protected static void Tap(Button button) => Forms.Run(button.SendClicked);

        protected static void Login(string user, string password, string api = "/api/")
        {
            Start(api);
            Find<Entry>("UserName").Text = user;
            Find<Entry>("Password").Text = password;
            // Single throws unless GrpLogin holds exactly one Button, so adding a second button
            // there breaks every login.
            Tap(Find<StackLayout>("GrpLogin").Children.OfType<Button>().Single());
        }

        protected static void OpenAccount(int index)
        {
            Login("grower", "secret");
            var accounts = Find<ListView>("Accounts");
            Forms.Run(() => accounts.SendItemTapped(accounts.ItemsSource.Cast<Account>().ElementAt(index)));
        }
    }

    public class MainPageTests : Phone
    {
        [Fact]
        public void StartShowsLoginWithSavedUserNameAndFocusOnPassword()
        {
            // Without a saved Properties.json, the first start has no user name to fill in.
            File.Delete(Path.Combine(AppContext.BaseDirectory, "Properties.json"));
            var app = Start();
            Assert.IsType<MainPage>(Assert.IsType<NavigationPage>(app.MainPage).RootPage);
            Assert.True(Find<StackLayout>("GrpLogin").IsVisible);

            app.Properties["username"] = "grower";
            app.SavePropertiesAsync();
            Start();
            Assert.Equal("grower", Find<Entry>("UserName").Text);
            Assert.True(Find<Entry>("Password").IsFocused);
        }

        [Fact]
        public void LoginListsPaidAccountsAndSavesUserName()
        {
            Login("grower", "secret");
            Assert.False(Find<StackLayout>("GrpLogin").IsVisible);
            var names = Find<ListView>("Accounts").ItemsSource.Cast<Account>().Select(account => account.CompanyName);
            Assert.Equal(new[] { "Riverside Vineyard", "Hillcrest Orchard", "Valley Farm" }, names);
            Start();
            Assert.Equal("grower", Find<Entry>("UserName").Text);
        }

        [Theory]
        [InlineData("grower", "wrong", "The user name or password is incorrect.")]
        [InlineData("visitor", "secret", "No paid DU accounts available")]
        [InlineData("grower", "secret", "Unable to log in", "/")]
        public void LoginShowsWhyNoAccountsAreListed(string user, string password, string error, string api = "/api/")
        {
            // With api "/", the calls miss the server's /api/ routes, and the 404 reply has no
            // JSON body.
            Login(user, password, api);
            Assert.Equal(error, Find<Label>("LblErr").Text);
            Assert.False(Find<StackLayout>("GrpDU").IsVisible);
        }

        class CloseRecorder : IAndroidMethods
        {
            /// <summary>
            /// Static, because the test holds no reference to the instance that DependencyService
            /// creates.
            /// </summary>
            public static bool Closed;
            public void CloseApp() => Closed = true;
        }

        [Fact]
        public void LogoutClosesTheApp()
        {
            DependencyService.Register<CloseRecorder>();
            Login("grower", "secret");
            Tap(Find<Button>("Logout"));
            Assert.True(CloseRecorder.Closed);
        }
    }
}
