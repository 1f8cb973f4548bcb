/*
 * Plots up to 72 stored positions, taken from two 36-entry longitude/latitude lists, and marks the
 * selected one and the device's live location. The constructor shifts the coordinates into
 * positive values and records their bounds. The first paint converts the points in place into
 * pixel positions, rotating the plot a quarter turn when it is wider than tall; later paints reuse
 * those positions. While the page is visible, geolocator updates store the latest fix and trigger
 * a repaint. Pinch and pan gestures scale and translate the whole page content within clamped
 * limits.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Plugin.Geolocator;

namespace ObdaZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FindDU : ContentPage
	{
		/// <summary>
		/// Cleared when every stored point has the same X, because the scale in the paint handler
		/// divides by MaxX - MinX.
		/// </summary>
		bool mapok = true;
		double panx, pany;
		double startScale, currentScale;
		double xOffset, yOffset;
		/// <summary>
		/// Set once Pt has been converted in place; converting again would shift and scale values
		/// that are already pixels.
		/// </summary>
		bool cvtflg = false;
		double MaxX, MaxY;
		/// <summary>
		/// With longitudes and latitudes in their usual ranges, shifted X lies in 180–540 and Y in
		/// 90–270, so the first valid point always replaces these starting minimums.
		/// </summary>
		double MinX = 1000;
		double MinY = 1000;
		/// <summary>
		/// Bounds of the converted pixel points; after conversion mxx and mxy hold the plot's width
		/// and height.
		/// </summary>
		double mxx=0, mxy=0;
		double mnx = 1000, mny = 1000;
		double sc;

		/// <summary>
		/// Entries 0–35 come from Lon/Lat and 36–71 from Lon2/Lat2; a missing entry holds 0 here
		/// and -1 after conversion.
		/// </summary>
		Point[] Pt = new Point[72];
		int idx = (int)Application.Current.Properties["FindEmitter"];
		Point Loc = new Point(0, 0);

		public FindDU ()
		{
			InitializeComponent ();

			DUs D = (DUs)Application.Current.Properties ["DUs"];
			if (D.Lon.Count == 36) {
				for (int i = 0; i < 36; i++) {
					if (D.Lon [i] != 0 && D.Lat [i] != 0) {
						// For example, longitude -100 and latitude 40 become X 260 and Y 140, so
						// north points up and east points right.
						Pt [i].X = 360 + D.Lon [i];
						Pt [i].Y = 180 - D.Lat [i];
						if (Pt [i].X < MinX) {
							MinX = Pt [i].X;
						}
						if (Pt [i].Y < MinY) {
							MinY = Pt [i].Y;
						}
						if (Pt [i].X > MaxX) {
							MaxX = Pt [i].X;
						}
						if (Pt [i].Y > MaxY) {
							MaxY = Pt [i].Y;
						}
					} else {
						Pt [i].X = 0;
						Pt [i].Y = 0;
					}
				}
			}
			if (D.Lon2.Count == 36) {
				for (int i = 0; i < 36; i++) {
					if (D.Lon2 [i] != 0 && D.Lat2 [i] != 0) {
						Pt [i+36].X = 360 + D.Lon2 [i];
						Pt [i+36].Y = 180 - D.Lat2 [i];
						if (Pt [i+36].X < MinX) {
							MinX = Pt [i+36].X;
						}
						if (Pt [i+36].Y < MinY) {
							MinY = Pt [i+36].Y;
						}
						if (Pt [i+36].X > MaxX) {
							MaxX = Pt [i+36].X;
						}
						if (Pt [i+36].Y > MaxY) {
							MaxY = Pt [i+36].Y;
						}
					} else {
						Pt [i+36].X = 0;
						Pt [i+36].Y = 0;
					}
				}
			}

			Loc.X = 0;
			Loc.Y = 0;
			if ((MaxX - MinX) == 0) {
				mapok = false;
			}
		}

		/// <summary>
		/// When already listening, the handler is not subscribed a second time.
		/// </summary>
		protected override async void OnAppearing ()
		{
			if (CrossGeolocator.Current.IsListening)
				return;

			try {
				// Updates arrive at least 5 seconds and 1 metre apart, with heading included.
				await CrossGeolocator.Current.StartListeningAsync (TimeSpan.FromSeconds (5), 1, true, new Plugin.Geolocator.Abstractions.ListenerSettings {
					ActivityType = Plugin.Geolocator.Abstractions.ActivityType.AutomotiveNavigation,
					AllowBackgroundUpdates = true,
					DeferLocationUpdates = true,
					DeferralDistanceMeters = 1,
					DeferralTime = TimeSpan.FromSeconds (1),
					ListenForSignificantChanges = true,
					PauseLocationUpdatesAutomatically = false
				});

				CrossGeolocator.Current.PositionChanged += Current_PositionChanged;
			} catch (Exception ex) {
				LblErr.Text = ex.Message;
			}
		}

		protected override async void OnDisappearing ()
		{
			CrossGeolocator.Current.PositionChanged -= Current_PositionChanged;
			await CrossGeolocator.Current.StopListeningAsync ();
		}

		void Current_PositionChanged (object sender, Plugin.Geolocator.Abstractions.PositionEventArgs e) {
			// Latitude is stored in X and longitude in Y; the paint handler relies on this swap.
			Loc.X = e.Position.Latitude;
			Loc.Y = e.Position.Longitude;
			canvasView.InvalidateSurface ();
		}

		void OnPinchUpdated (object sender, PinchGestureUpdatedEventArgs e)
		{
			if (e.Status == GestureStatus.Started) {
				startScale = Content.Scale;
				Content.AnchorX = 0;
				Content.AnchorY = 0;
			}

			if (e.Status == GestureStatus.Running) {
				// Each update adds the pinch change, weighted by the scale at the start, and the
				// result is never allowed below 1.
				currentScale += (e.Scale - 1) * startScale;
				currentScale = Math.Max (1, currentScale);

				var renderedX = Content.X + xOffset;
				var deltaX = renderedX / Width;
				var deltaWidth = Width / (Content.Width * startScale);
				var originX = (e.ScaleOrigin.X - deltaX) * deltaWidth;

				var renderedY = Content.Y + yOffset;
				var deltaY = renderedY / Height;
				var deltaHeight = Height / (Content.Height * startScale);
				var originY = (e.ScaleOrigin.Y - deltaY) * deltaHeight;

				var targetX = xOffset - (originX * Content.Width) * (currentScale - startScale);
				var targetY = yOffset - (originY * Content.Height) * (currentScale - startScale);

				// Keeps the scaled content covering the view, with translation between -(size ×
				// (scale - 1)) and 0.
				Content.TranslationX =
					Math.Min (0, Math.Max (targetX, -Content.Width * (currentScale - 1)));
				Content.TranslationY =
					Math.Min (0, Math.Max (targetY, -Content.Height * (currentScale - 1)));

				Content.Scale = currentScale;
			}

			if (e.Status == GestureStatus.Completed) {
				xOffset = Content.TranslationX;
				yOffset = Content.TranslationY;
			}
		}

		void OnPanUpdated (object sender, PanUpdatedEventArgs e)
		{
			switch (e.StatusType) {
			case GestureStatus.Running:
				// Pan offsets are cumulative from the last completed pan and stay within the
				// content's overhang past the screen.
				Content.TranslationX = Math.Max (Math.Min (0, panx + e.TotalX), -Math.Abs (Content.Width - App.DisplayScreenWidth));
				Content.TranslationY = Math.Max (Math.Min (0, pany + e.TotalY), -Math.Abs (Content.Height - App.DisplayScreenHeight));
				break;

			case GestureStatus.Completed:
				panx = Content.TranslationX;
				pany = Content.TranslationY;
				break;
			}
		}
		void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args) {

			if (!mapok) {
				return;
			}

			float pxd = (float)App.DisplayScaleFactor;
			float xc = (float)canvasView.Width * pxd;
			float yc = (float)canvasView.Height * pxd;

			float ex, ey;
			if (cvtflg == false) {
				double sx, sy;
				// When the data is wider than tall, the plot will be rotated, so X is fitted to
				// the canvas height and Y to its width. For example, with a 1080×1920 canvas and
				// ranges 2 by 1: sx = 945 and sy = 1050, so sc = 945.
				if ((MaxX - MinX) > (MaxY - MinY)) {
					sx = (yc - 30) / (MaxX - MinX);
					sy = (xc - 30) / (MaxY - MinY);
				} else {
					sx = (xc - 30) / (MaxX - MinX);
					sy = (yc - 30) / (MaxY - MinY);
				}

				if (sx > sy) {
					sc = sy;
				} else {
					sc = sx;
				}
				for (int i = 0; i < 72; i++) {
					// Only points with both coordinates positive are placed; the rest become -1 so
					// they are skipped later.
					if (Pt [i].X > 0 && Pt [i].Y > 0) {
						Pt [i].X = Pt [i].X - MinX;
						Pt [i].Y = Pt [i].Y - MinY;
						Pt [i].X = Pt [i].X * sc;
						Pt [i].Y = Pt [i].Y * sc;

						if (Pt [i].X < mnx) {
							mnx = Pt [i].X;
						}
						if (Pt [i].Y < mny) {
							mny = Pt [i].Y;
						}
						if (Pt [i].X > mxx) {
							mxx = Pt [i].X;
						}
						if (Pt [i].Y > mxy) {
							mxy = Pt [i].Y;
						}
					} else {
						Pt [i].X = -1;
						Pt [i].Y = -1;
					}
				}

				if ((MaxX - MinX) > (MaxY - MinY)) {
					double xx = mxx;
					mxx = mxy;
					mxy = xx;
					// Rotates a quarter turn: new X = plot width - old Y, and new Y = old X.
					for (int i = 0; i < 72; i++) {
						if (Pt [i].X >= 0 || Pt [i].Y >= 0) {
							xx = Pt [i].X;
							Pt [i].X = mxx - Pt[i].Y;
							Pt [i].Y = xx;
						}
					}
					ImgNorthR.IsVisible = true;
				} else {
					ImgNorth.IsVisible = true;
				}

				mnx = 0;
				mny = 0;
				// Adds a 10-pixel margin on each side of the points.
				mxx = mxx + 20;
				mxy = mxy + 20;
				for (int i = 0; i < 72; i++) {
					if (Pt [i].X >= 0 || Pt [i].Y >= 0) {
						Pt [i].X = Pt [i].X + 10;
						Pt [i].Y = Pt [i].Y + 10;
					}
				}
				cvtflg = true;
			}
			// Centres the plot in the canvas.
			ex = ((float)(xc - mxx)) / 2.0f;
			ey = ((float)(yc - mxy)) / 2.0f;

			SKCanvas cv = args.Surface.Canvas;

			cv.Clear ();

			var paint0 = new SKPaint {
				Color = SKColors.Black,
				StrokeWidth = 5,
				StrokeCap = SKStrokeCap.Round,
				TextSize = 60
			};

			var paint1 = new SKPaint { 
				Color = SKColors.White,
			};

			var paint2 = new SKPaint { 
				Color = SKColors.Red,
			};

			var paint3 = new SKPaint {
				Color = SKColors.Blue,
				StrokeWidth = 1
			};

			// The black rectangle extends 2 pixels past the white one, which leaves a border.
			var rect0 = new SKRect (ex + (((float)mnx) - 2), ey + ((float)mny) - 2, ex + (((float)mxx)) + 2, ey + (((float)mxy)) + 2);
			cv.DrawRect (rect0, paint0);
			var rect1 = new SKRect (ex + ((float)mnx), ey + ((float)mny), ex + (float)mxx, ey + (float)mxy);
			cv.DrawRect (rect1, paint1);

			for (int i = 0; i < 72; i++) {
				if (Pt [i].X > 0 || (Pt [i].Y > 0 && i != idx)) {
					cv.DrawCircle(ex+((float)Pt[i].X),ey+((float)Pt[i].Y),5,paint2);
				}
			}

			// Drawn after the red dots so the selected point's blue circle and cross lie on top.
			if (Pt [idx].X > 0 || Pt [idx].Y > 0) {
				cv.DrawCircle(ex+((float)Pt[idx].X),ey+((float)Pt[idx].Y),5,paint3);
				cv.DrawLine(ex+((float)Pt[idx].X)-6,ey+((float)Pt[idx].Y)-6,ex+((float)Pt[idx].X)+6,ey+((float)Pt[idx].Y)+6, paint3);
				cv.DrawLine(ex+((float)Pt[idx].X)-6,ey+((float)Pt[idx].Y)+6,ex+((float)Pt[idx].X)+6,ey+((float)Pt[idx].Y)-6, paint3);
			}

			// A fix with latitude or longitude exactly 0 is treated as no fix.
			if (Loc.X != 0 && Loc.Y != 0) {
				// Applies the same shift, scale, margin and rotation as the stored points.
				float cx = 360f + (float)Loc.Y - (float)MinX;
				float cy = 180f - (float)Loc.X - (float)MinY;
				cx = cx * (float)sc + 10;
				cy = cy * (float)sc + 10;

				if ((MaxX - MinX) > (MaxY - MinY)) {
					float xx = cx;
					cx = (float)mxx - cy;
					cy = xx;
				}
		
				// Gives a 10-pixel tolerance, measured against the full canvas size.
				if (((cx + 10) < 0) || ((cy + 10) < 0) || ((cx - 10) > xc) || ((cy - 10) > yc)) {
					LblErr.Text = "Outside Map";
				} else {
					LblErr.Text = Loc.X.ToString () + ", " + Loc.Y.ToString ();
					paint3.Style = SKPaintStyle.Stroke;
					paint3.StrokeWidth = 5;
					cv.DrawCircle (ex + cx, ey + cy, 20, paint3);
				}
			}
		}

		void BacktoDU (object sender, EventArgs e) {
			App.Current.MainPage.Navigation.PopModalAsync ();
		}
	}
}
