using System.Linq;
using Plugin.Geolocator;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xunit;

namespace ObdaZa.Tests
{
    public class DUPageTests : Phone
    {
        /// <summary>
        /// Every Entry under the top page in tree order, which on DUPage is the emitter order.
        /// </summary>
        static Entry[] Readings => All(Top).OfType<Entry>().ToArray();

        [Theory]
        [InlineData(0, 36, "Duration: 30", null)]
        [InlineData(1, 72, "Duration: 45", null)]
        [InlineData(2, 0, null, "No DU test for this account")]
        public void AccountOpensItsDUTest(int account, int rows, string duration, string error)
        {
            OpenAccount(account);
            Assert.Equal(rows, Readings.Length);
            Assert.Equal(duration, Find<Label>("LblDuration").Text);
            Assert.Equal(error, Find<Label>("LblErr").Text);
        }

        [Theory]
        [InlineData("5", "DU: 57.1  FV: 50.0", "")]
        [InlineData("abc", "", "Reading 4 is not a number")]
        public void CalculateShowsDUAndFV(string reading, string result, string error)
        {
            OpenAccount(0);
            foreach (var entry in Readings) entry.Text = "10";
            // Entries 4 to 12 get the reading and the rest stay 10. With 5, the server sorts nine
            // 5s below 27 10s. The lowest quarter averages 5 and all 36 average 8.75, so DU is 5 /
            // 8.75 = 57.1 % and FV is (10 - 5) / 10 = 50.0 %. With abc, the fourth reading fails
            // first.
            foreach (var entry in Readings.Skip(3).Take(9)) entry.Text = reading;
            Tap(Find<Button>("BtnCalc"));
            Assert.Equal(result, Find<Label>("LblDUFV").Text);
            Assert.Equal(error, Find<Label>("LblErr").Text);
        }

        static SKCanvasView FindEmitter(int account, int emitter)
        {
            OpenAccount(account);
            // emitter is zero-based and counts Find buttons in tree order, so 40 picks row 41,
            // which lies in the second set of 36.
            Tap(All(Top).OfType<Button>().Where(button => button.Text == "Find").ElementAt(emitter));
            Top.SetSize(360, 640);
            return Find<SKCanvasView>("canvasView");
        }

        static SKPoint Centre(SKCanvasView map, SKColor color)
        {
            var pixels = SKBitmap.FromImage(map.Paint(720, 1280)).Pixels;
            // Only exact colour matches count; when there are none, Average throws, so each colour
            // must be painted somewhere.
            var found = Enumerable.Range(0, pixels.Length).Where(i => pixels[i] == color).ToArray();
            // Pixels are row-major and 720 wide, so i % 720 is x and i / 720 is y.
            return new SKPoint((float)found.Average(i => i % 720), (float)found.Average(i => i / 720));
        }

        [Theory]
        [InlineData(0, 9, "ImgNorthR")]
        [InlineData(1, 40, "ImgNorth")]
        public void FindDrawsTheEmitterAndThePhonesPosition(int account, int emitter, string north)
        {
            var map = FindEmitter(account, emitter);
            var chosen = Centre(map, SKColors.Blue);
            Assert.NotEqual(chosen, Centre(map, SKColors.Red));
            Assert.True(Find<Image>(north).IsVisible);

            var emitters = (DUs)Application.Current.Properties["DUs"];
            double lat = emitter < 36 ? emitters.Lat[emitter] : emitters.Lat2[emitter - 36];
            double lon = emitter < 36 ? emitters.Lon[emitter] : emitters.Lon2[emitter - 36];
            Forms.Run(() => CrossGeolocator.Current.ReportPosition(lat, lon));
            var label = Find<Label>("LblErr");
            Assert.Equal(lat + ", " + lon, label.Text);
            Assert.InRange(SKPoint.Distance(Centre(map, SKColors.Blue), chosen), 0, 4);

            Tap(Find<Button>("BtnBack"));
            Assert.IsType<DUPage>(Top);
            FindEmitter(account, emitter);
            // label still belongs to the first, now closed FindDU page, so its unchanged text
            // shows that page no longer follows the position.
            Forms.Run(() => CrossGeolocator.Current.ReportPosition(1, 1));
            Assert.Equal(lat + ", " + lon, label.Text);
        }

        [Fact]
        public void PinchZoomsAndPanMovesTheMapWithinItsBounds()
        {
            var map = FindEmitter(0, 0);
            var centre = new Point(0.5, 0.5);
            var pinch = map.GestureRecognizers.OfType<PinchGestureRecognizer>().Single();
            pinch.SendPinch(map, GestureStatus.Started, 1, centre);
            for (int step = 0; step < 3; step++) pinch.SendPinch(map, GestureStatus.Running, 1.5, centre);
            map.GestureRecognizers.OfType<PanGestureRecognizer>().Single().SendPan(map, GestureStatus.Running, -1000, -50);
            var content = ((ContentPage)Top).Content;
            Assert.True(content.Scale > 1);
            // The pan of -1000 across is held at -360, while -50 down passes unchanged.
            Assert.Equal(new[] { -360.0, -50 }, new[] { content.TranslationX, content.TranslationY });
            Tap(Find<Button>("BtnBack"));
        }
    }
}
