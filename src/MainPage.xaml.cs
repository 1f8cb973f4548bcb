/*
 * Code-behind for the login page: a user signs in, picks an account from the returned list, and
 * the page fetches that account's DU data before opening DUPage as a modal page. Login_Clicked and
 * AcctItemTapped read login results and tokens from Application.Current.Properties, not from
 * return values, so Core.GetLogin must run first and fill the token and loginid keys. The password
 * is scrambled by StrCrypt before it is sent, and the username is kept in the persisted properties
 * so it can be filled in on the next launch.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Text;
using Xamarin.Forms;

namespace ObdaZa
{
    public partial class MainPage : ContentPage, INotifyPropertyChanged
    {
        private bool isLoading;   
        /// <summary>
        /// Bound from XAML through BindingContext = this, so each set raises PropertyChanged and
        /// refreshes bound views.
        /// </summary>
        public bool IsLoading
        {
            get { return isLoading; }

            set
            {
                isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Replaced with the result of Core.GetAccounts after a successful login.
        /// </summary>
        Accounts Accts = new Accounts();
        List<String> Acctlst = new List<string>();
        /// <summary>
        /// CompanyID of the tapped account, kept so it can be stored as text for DUPage.
        /// </summary>
        int DUid;
        public MainPage()
        {
            InitializeComponent();
            IsLoading = false;
            this.BindingContext = this;
        }
        protected override void OnAppearing()       // Focus on UserName
        {
            if (GrpLogin.IsVisible)                 // Login Group
            {
                // A username saved by an earlier successful login is filled in, so focus goes
                // straight to the password.
                var properties = Application.Current.Properties;
                if (properties.ContainsKey("username"))
                {
                   UserName.Text = (string)properties["username"];
                    Password.Focus();
                }
                else UserName.Focus();
            }
        }
        async private void Login_Clicked(object sender, EventArgs e)
        {
            LblErr.Text = "";
            string Pwd = StrCrypt(Password.Text, 45897);
            // Set before the await and cleared after it, so the bound busy state covers the whole
            // login call.
            IsLoading = true;
            await Core.GetLogin(UserName.Text, Pwd);
            IsLoading = false;
            // The outcome is read from keys in the property dictionary; a null "error" value
            // together with a "loginid" key counts as success.
            if (Application.Current.Properties.ContainsKey("error"))
            {
                if (Application.Current.Properties["error"] != null)
                {
                    LblErr.Text = Application.Current.Properties["error_description"].ToString();
                }
                else if (Application.Current.Properties.ContainsKey("loginid"))                                       // Login complete
                {
                    GrpLogin.IsVisible = false;
                    string token = Application.Current.Properties["token"] as string;
                    string loginid = Application.Current.Properties["loginid"] as string;
                    // GrpLogin is already hidden here, so a null result shows the error message
                    // with neither group visible.
                    Accts = await Core.GetAccounts(token, loginid);
                    if (Accts != null)
                    {
                        Accounts.ItemsSource = Accts.Account;
                        GrpDU.IsVisible = true;
                    }
                    else LblErr.Text = "No paid DU accounts available";

                    var properties = Application.Current.Properties;
                    // The name is stored only after a successful login, and SavePropertiesAsync
                    // writes it to storage for later launches.
                    if (!properties.ContainsKey("username")) properties.Add("username", UserName.Text);
                    else properties["username"] = UserName.Text;
                    await Application.Current.SavePropertiesAsync();

                    if (Device.RuntimePlatform == Device.Android)
                    {
                        Logout.IsVisible = true;
                    }
                }
                else LblErr.Text = "Unable to log in";
            }
            else LblErr.Text = "Unable to log in";

        }
        private void Logout_Clicked(object sender, EventArgs e)
        {
            // Logout is made visible only on Android, and closing goes through the platform
            // implementation fetched from DependencyService.
            if (Device.RuntimePlatform == Device.Android)
            {
                DependencyService.Get<IAndroidMethods>().CloseApp();
            }
        }
        public async void AcctItemTapped(object o, ItemTappedEventArgs e)                 // Account selected
        {
            var Acct = e.Item as Account;
            DUid = Acct.CompanyID;
            if (Application.Current.Properties.ContainsKey("token"))
            {
                string token = (string)Application.Current.Properties["token"];
                if (token != null)
                {
                    DUs CompDUs = await Core.GetDUs(token, DUid);
                    if (CompDUs != null)
                    {
                        // DUPage reads the fetched DUs and the id, as text, from these properties,
                        // so they must be set before the push.
                        Application.Current.Properties["DUs"] = CompDUs;
                        Application.Current.Properties["DUid"] = DUid.ToString();
                        NavigationPage pg = new NavigationPage(new DUPage());
                        await Application.Current.MainPage.Navigation.PushModalAsync(pg);
                    }
                }
                else LblErr.Text = "Not logged in";
            }
            else LblErr.Text = "Not logged in";
        }
        /// <summary>
        /// Mixes each character with its neighbours over four passes, two running forward and two
        /// backward, using four keys derived from Key by modulo. Because * and % bind tighter than
        /// ^, each term is (nKeyN * neighbour) % 256, and it is XORed with both values. ASCII input
        /// keeps each value below 256.
        /// </summary>
        private string StrCrypt(string sStr, long Key)                          // Encrypt/Decrypt String with Key
        {
            if (sStr == null) return "";
            long nLen = sStr.Length + 1;
            long i, nKey1, nKey2, nKey3, nKey4;

            long[] anStr = new long[nLen];
            string sNew = new string(' ', (int)nLen - 1);
            
            nKey1 = 11 + Key % 233;
            nKey2 = 7 + Key % 239;
            nKey3 = 5 + Key % 241;
            nKey4 = 3 + Key % 251;

            // The leading space moves the text to indexes 1 through nLen-1 and leaves index 0
            // unused. For "abc", nLen is 4 and indexes 1 to 3 hold the three bytes.
            byte[] asciiBytes = Encoding.ASCII.GetBytes(" " + sStr);
            for (i = 1; i < nLen; i++) anStr[i] = asciiBytes[i];
            
            // For short input the passes with narrower ranges do nothing: with "ab" (nLen 3), only
            // the third and fourth passes change any value.
            for (i = 1; i < nLen - 2; i++) anStr[i] = anStr[i] ^ anStr[i + 2] ^ nKey4 * anStr[i + 1] % 256;
            for (i = nLen - 1; i > 2; i--) anStr[i] = anStr[i] ^ anStr[i - 2] ^ nKey3 * anStr[i - 1] % 256;
            for (i = 1; i < nLen - 1; i++) anStr[i] = anStr[i] ^ anStr[i + 1] ^ nKey2 * anStr[i + 1] % 256;
            for (i = nLen - 1; i > 1; i--) anStr[i] = anStr[i] ^ anStr[i - 1] ^ nKey1 * anStr[i - 1] % 256;
            sNew = "";
            for (i = 1; i < nLen; i++) sNew = sNew + Convert.ToChar(anStr[i]).ToString();

            return sNew;
        }
    }
}

/// <summary>
/// Implemented in the Android project and resolved at runtime through DependencyService.
/// </summary>
public interface IAndroidMethods
{
    void CloseApp();
}
