/*
 * Lists one editable reading per emitter of the chosen DU test and asks the server for its DU and
 * FV. The constructor builds a numbered row with an entry and a Find button for each emitter from
 * the DUs, duration and Second36 entries in the app's Properties. Calc_Clicked also needs token
 * and DUid there. Find opens FindDU modally for one emitter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObdaZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DUPage : ContentPage
    {
        /// <summary>
        /// Entries in emitter order; Calc_Clicked sends the first 36 as DU and the rest, if any, as
        /// DU2.
        /// </summary>
        List<Entry> Readings = new List<Entry>();

        public DUPage()
        {
            InitializeComponent();

            DUs D = (DUs)Application.Current.Properties["DUs"];
            // With an error the constructor stops here: no rows are added, GrpDU is not made
            // visible and Readings stays empty.
            if (!string.IsNullOrEmpty(D.Err))
            {
                LblErr.Text = D.Err;
                return;
            }
            LblDuration.Text = "Duration: " + Application.Current.Properties["duration"];
            // Rows 37 to 72 read DU2 from index i - 36, so row 40 (i = 39) shows DU2[3].
            int count = (string)Application.Current.Properties["Second36"] == "true" ? 72 : 36;
            for (int i = 0; i < count; i++)
            {
                // A copy made on each pass, because a lambda capturing i would see its final
                // value, count, in every handler.
                int emitter = i;
                var reading = new Entry { Text = (i < 36 ? D.DU[i] : D.DU2[i - 36]).ToString() };
                var find = new Button { Text = "Find" };
                find.Clicked += async (sender, e) =>                      // Show the emitter on the map
                {
                    Application.Current.Properties["FindEmitter"] = emitter;
                    await Navigation.PushModalAsync(new FindDU());
                };
                Readings.Add(reading);
                Rows.Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, Children = { new Label { Text = (i + 1).ToString() }, reading, find } });
            }
            GrpDU.IsVisible = true;
        }

        async void Calc_Clicked(object sender, EventArgs e)               // Server calculates DU and FV
        {
            LblErr.Text = "";
            LblDUFV.Text = "";
            var json = new JObject { ["DU"] = new JArray(Readings.Take(36).Select(r => r.Text)) };
            if (Readings.Count > 36) json["DU2"] = new JArray(Readings.Skip(36).Select(r => r.Text));
            DUFV dufv = await Core.PutDUs((string)Application.Current.Properties["token"], (string)Application.Current.Properties["DUid"], json);
            if (dufv == null) LblErr.Text = "Unable to calculate DU";
            else if (!string.IsNullOrEmpty(dufv.DUEr)) LblErr.Text = dufv.DUEr;
            else LblDUFV.Text = "DU: " + dufv.DU + "  FV: " + dufv.FV;
        }

        void BacktoMain(object sender, EventArgs e)
        {
            Navigation.PopModalAsync();
        }
    }
}
