// Stands in for Syncfusion.XForms.SignaturePad.SfSignaturePad of the Syncfusion.Xamarin.SfSignaturePad package.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Syncfusion.XForms.Graphics;
using Xamarin.Forms;

namespace Syncfusion.XForms.SignaturePad
{
    /// <summary>
    /// A pad the user signs on with a finger. Each stroke is given to <see cref="AddStroke"/>;
    /// <see cref="Save"/> draws the strokes in <see cref="StrokeColor"/> on white and puts the
    /// PNG picture in <see cref="ImageSource"/>, or null when nothing was drawn;
    /// <see cref="Clear"/> wipes the pad.
    /// </summary>
    public class SfSignaturePad : ContentView
    {
        public static readonly BindableProperty ImageSourceProperty =
            BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(SfSignaturePad), null, BindingMode.TwoWay);

        public static readonly BindableProperty StrokeColorProperty =
            BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(SfSignaturePad), Color.Black);

        public static readonly BindableProperty MinimumStrokeWidthProperty =
            BindableProperty.Create(nameof(MinimumStrokeWidth), typeof(double), typeof(SfSignaturePad), 0.5);

        public static readonly BindableProperty MaximumStrokeWidthProperty =
            BindableProperty.Create(nameof(MaximumStrokeWidth), typeof(double), typeof(SfSignaturePad), 5d);

        private readonly List<List<Point>> _strokes = new List<List<Point>>();
        private readonly Label _face = new Label();

        public SfSignaturePad()
        {
            Content = _face;
            UpdateFace();
            // A touch without movement marks a dot where the finger lands. A tap that carries no position (the console
            // host's "tap") lands right of the last mark, so successive taps sign left to right.
            var touch = new TapGestureRecognizer();
            touch.Tapped += (s, e) =>
            {
                var x = 10d + 12d * _strokes.Count;
                AddStroke(new[] { new Point(x, 10), new Point(x + 6, 16) });
            };
            GestureRecognizers.Add(touch);
        }

        public ImageSource ImageSource { get => (ImageSource)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }

        public Color StrokeColor { get => (Color)GetValue(StrokeColorProperty); set => SetValue(StrokeColorProperty, value); }

        public double MinimumStrokeWidth { get => (double)GetValue(MinimumStrokeWidthProperty); set => SetValue(MinimumStrokeWidthProperty, value); }

        public double MaximumStrokeWidth { get => (double)GetValue(MaximumStrokeWidthProperty); set => SetValue(MaximumStrokeWidthProperty, value); }

        /// <summary>
        /// The finger's path across the pad, in pad coordinates.
        /// </summary>
        public void AddStroke(IEnumerable<Point> points)
        {
            var stroke = points?.ToList();
            if (stroke == null || stroke.Count == 0)
                return;
            _strokes.Add(stroke);
            UpdateFace();
        }

        public void Clear()
        {
            _strokes.Clear();
            UpdateFace();
        }

        public void Save()
        {
            if (_strokes.Count == 0)
            {
                ImageSource = null;
                return;
            }

            var width = WidthRequest > 0 ? (int)WidthRequest : (int)System.Math.Ceiling(_strokes.SelectMany(x => x).Max(p => p.X) + MaximumStrokeWidth);
            var height = HeightRequest > 0 ? (int)HeightRequest : (int)System.Math.Ceiling(_strokes.SelectMany(x => x).Max(p => p.Y) + MaximumStrokeWidth);
            var raster = new Raster(System.Math.Max(width, 1), System.Math.Max(height, 1), Color.White);
            // A finger's pressure varies the width between the minimum and maximum; the average is drawn.
            var strokeWidth = (MinimumStrokeWidth + MaximumStrokeWidth) / 2;
            foreach (var stroke in _strokes)
                raster.DrawStroke(stroke, strokeWidth, StrokeColor);

            var png = raster.ToPng();
            ImageSource = ImageSource.FromStream(() => new MemoryStream(png, false));
        }

        private void UpdateFace()
        {
            _face.Text = _strokes.Count == 0 ? "Sign here" : $"Signed ({_strokes.Count} strokes)";
        }
    }
}
