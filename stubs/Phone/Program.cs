// Stand-in for ObdaZa's Android head project: plays the phone platform's part on the console. It starts the app on
// a 360 x 640 screen at scale 2, prints the top page and runs the commands read from standard input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObdaZa;
using Plugin.Geolocator;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

class AndroidMethods : IAndroidMethods
{
    public void CloseApp() => Environment.Exit(0);
}

static class Program
{
    static readonly List<View> screen = new List<View>();

    static void Main(string[] args)
    {
        Forms.Init(Device.Android);
        App.DisplayScreenWidth = 720;
        App.DisplayScreenHeight = 1280;
        App.DisplayScaleFactor = 2;
        DependencyService.Register<AndroidMethods>();
        Core.ApiUrl = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/api/";
        Forms.LoadApplication(new App());
        for (string line = ""; line != null && line != "quit"; line = Console.ReadLine()?.Trim())
        {
            Console.WriteLine("> " + line);
            try
            {
                if (line != "") Forms.Run(() => Command(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)));
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
            }
            Show();
        }
    }

    static void Show()                                                    // the top page, every visible element numbered
    {
        var page = Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() ?? Application.Current.MainPage;
        page.SetSize(360, 640);
        Walk(page);
        foreach (var canvas in screen.OfType<SKCanvasView>())            // painting may change what shows
            File.WriteAllBytes(canvas.Name + ".png", canvas.Paint(720, 1280).Encode().ToArray());
        Walk(page);
        Console.WriteLine("== " + ((page as NavigationPage)?.RootPage ?? page).GetType().Name);
        for (int n = 1; n <= screen.Count; n++)
        {
            var view = screen[n - 1];
            string text = view switch
            {
                Entry entry => entry.IsPassword ? new string('*', (entry.Text ?? "").Length) : entry.Text,
                Label label => label.Text,
                Button button => button.Text,
                Image image => image.Source,
                ActivityIndicator indicator => indicator.IsRunning ? "running" : "",
                SKCanvasView canvas => "painted into " + canvas.Name + ".png",
                ListView list => string.Concat(list.ItemsSource?.Cast<object>().Select((item, k) => "\n   " + (k + 1) + ". " + Cell(list, item)) ?? new string[0]),
                _ => ""
            };
            if (view.IsFocused) text += " (focus)";
            if (view.Scale != 1 || view.TranslationX != 0 || view.TranslationY != 0)
                text += $"(scale {view.Scale:0.##}, translation {view.TranslationX:0}, {view.TranslationY:0})";
            Console.WriteLine(n + " " + view.GetType().Name + " " + view.Name + ": " + text);
        }
    }

    static string Cell(ListView list, object item)
    {
        var cell = (TextCell)list.ItemTemplate.CreateContent();
        cell.BindingContext = item;
        return cell.Text;
    }

    static void Walk(Element element)
    {
        if (element is Page) screen.Clear();
        if (element is VisualElement visual && !visual.IsVisible) return;
        if (element is View view) screen.Add(view);
        foreach (var child in element.LogicalChildren) Walk(child);
    }

    static void Command(string[] words)
    {
        double Number(int i) => double.Parse(words[i]);
        var target = words[0] == "gps" || words[0] == "back" ? null : screen[int.Parse(words[words[0].All(char.IsDigit) ? 0 : 1]) - 1];
        var centre = new Point(0.5, 0.5);
        if (words[0] == "gps") CrossGeolocator.Current.ReportPosition(Number(1), Number(2));
        else if (words[0] == "back" && Application.Current.MainPage.Navigation.ModalStack.Count > 0) Application.Current.MainPage.Navigation.PopModalAsync();
        else if (words[0] == "pinch")
        {
            var pinch = target.GestureRecognizers.OfType<PinchGestureRecognizer>().First();
            pinch.SendPinch(target, GestureStatus.Started, 1, centre);
            // Xamarin.Forms gives each Running update a scale relative to the previous one, so
            // five steps of the fifth root multiply back to the given factor: "pinch 4 2" grows
            // element 4 by about 1.149 five times. A phone sends as many updates as the fingers
            // produce.
            for (int step = 0; step < 5; step++) pinch.SendPinch(target, GestureStatus.Running, Math.Pow(Number(2), 0.2), centre);
            pinch.SendPinch(target, GestureStatus.Completed, 1, centre);
        }
        else if (words[0] == "pan")
        {
            var pan = target.GestureRecognizers.OfType<PanGestureRecognizer>().First();
            pan.SendPan(target, GestureStatus.Running, Number(2), Number(3));
            pan.SendPan(target, GestureStatus.Completed, Number(2), Number(3));
        }
        else if (target is Entry entry) entry.Text = string.Join(" ", words.Skip(1));
        else if (target is ListView list) list.SendItemTapped(list.ItemsSource.Cast<object>().ElementAt(int.Parse(words[1]) - 1));
        else (target as Button)?.SendClicked();
    }
}
