// Stands in for Syncfusion.SfImageEditor.XForms.SfImageEditor, ImageSavingEventArgs, ShapeType, PenSettings and ToolbarSettings of the Syncfusion.Xamarin.SfImageEditor package.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Syncfusion.XForms.Graphics;
using Xamarin.Forms;

namespace Syncfusion.SfImageEditor.XForms
{
    public enum ShapeType
    {
        Circle,
        Rectangle,
        Arrow,
        Path,
        Line
    }

    public class PenSettings
    {
        public Color Color { get; set; } = Color.Black;

        public int StrokeWidth { get; set; } = 5;
    }

    public class ToolbarSettings : BindableObject
    {
        public static readonly BindableProperty IsVisibleProperty =
            BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(ToolbarSettings), true);

        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }
    }

    public class ImageSavingEventArgs : EventArgs
    {
        public ImageSavingEventArgs(Stream stream)
        {
            Stream = stream;
        }

        /// <summary>
        /// The edited image.
        /// </summary>
        public Stream Stream { get; }

        /// <summary>
        /// Set to true to keep the editor from saving the image to the device's pictures.
        /// </summary>
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// An image editor: the image of <see cref="Source"/> with shapes added on it, and a toolbar of
    /// Save, Reset, Undo and Redo. <see cref="Save"/> hands the image to
    /// <see cref="ImageSaving"/> and, unless cancelled, stores it in the device's pictures
    /// (the user's pictures folder). With no source the editor is a blank white
    /// canvas and the saved image is that canvas with the pen strokes drawn on it. Shapes and
    /// strokes are drawn by the user's finger; a stroke is given to <see cref="AddStroke"/>.
    /// </summary>
    public class SfImageEditor : ContentView
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(SfImageEditor), null,
                propertyChanged: (b, o, n) => ((SfImageEditor)b).OnSourceChanged());

        private static readonly string[] ToolbarItemNames = { "Save", "Reset", "Undo", "Redo" };

        private readonly Image _image = new Image();
        private readonly StackLayout _toolbar = new StackLayout { Orientation = StackOrientation.Horizontal };
        private readonly Dictionary<string, bool> _toolbarItemVisibility = ToolbarItemNames.ToDictionary(x => x, x => true, StringComparer.OrdinalIgnoreCase);
        private readonly List<Shape> _shapes = new List<Shape>();
        private readonly Stack<Shape> _undone = new Stack<Shape>();

        public SfImageEditor()
        {
            ToolbarSettings = new ToolbarSettings();
            ToolbarSettings.PropertyChanged += (s, e) => BuildToolbar();
            Content = new StackLayout { Children = { _toolbar, _image } };
            BuildToolbar();
        }

        public event EventHandler<ImageSavingEventArgs> ImageSaving;

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }

        public ToolbarSettings ToolbarSettings { get; }

        /// <summary>
        /// Shows or hides the named toolbar items; <paramref name="names"/> is a comma-separated list.
        /// </summary>
        public void SetToolbarItemVisibility(string names, bool isVisible)
        {
            foreach (var name in (names ?? string.Empty).Split(',').Select(x => x.Trim()).Where(x => x.Length > 0))
                _toolbarItemVisibility[name] = isVisible;
            BuildToolbar();
        }

        /// <summary>
        /// Starts a new shape; a path's stroke is drawn with the pen settings given.
        /// </summary>
        public void AddShape(ShapeType shapeType, PenSettings settings)
        {
            _shapes.Add(new Shape(shapeType, settings ?? new PenSettings()));
            _undone.Clear();
        }

        /// <summary>
        /// The finger's path across the editor, drawn into the current path shape.
        /// </summary>
        public void AddStroke(IEnumerable<Point> points)
        {
            var shape = _shapes.LastOrDefault(x => x.Type == ShapeType.Path);
            if (shape == null)
            {
                shape = new Shape(ShapeType.Path, new PenSettings());
                _shapes.Add(shape);
            }
            shape.Strokes.Add(points.ToList());
            _undone.Clear();
        }

        /// <summary>
        /// Removes every shape and stroke, leaving the image as loaded.
        /// </summary>
        public void Reset()
        {
            _shapes.Clear();
            _undone.Clear();
        }

        public void Save()
        {
            var image = Render();
            var args = new ImageSavingEventArgs(new MemoryStream(image, false));
            ImageSaving?.Invoke(this, args);
            if (args.Cancel)
                return;

            var folder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures, Environment.SpecialFolderOption.Create);
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Path.GetTempPath(), "Pictures");
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, $"ImageEditor_{DateTime.Now:yyyyMMdd_HHmmssfff}.png"), image);
        }

        /// <summary>
        /// The image as edited. A loaded picture is given back as it is; a blank canvas is drawn
        /// with its strokes.
        /// </summary>
        private byte[] Render()
        {
            var source = ReadSource();
            if (source != null)
                return source;

            var width = WidthRequest > 0 ? (int)WidthRequest : 400;
            var height = HeightRequest > 0 ? (int)HeightRequest : 300;
            var raster = new Raster(width, height, Color.White);
            foreach (var shape in _shapes.Where(x => x.Type == ShapeType.Path))
                foreach (var stroke in shape.Strokes)
                    raster.DrawStroke(stroke, shape.Settings.StrokeWidth, shape.Settings.Color);
            return raster.ToPng();
        }

        private byte[] ReadSource()
        {
            switch (Source)
            {
                case StreamImageSource streamSource:
                    using (var stream = streamSource.Stream(CancellationToken.None).GetAwaiter().GetResult())
                    using (var memory = new MemoryStream())
                    {
                        if (stream == null)
                            return null;
                        stream.CopyTo(memory);
                        return memory.ToArray();
                    }
                case FileImageSource fileSource when File.Exists(fileSource.File):
                    return File.ReadAllBytes(fileSource.File);
                default:
                    return null;
            }
        }

        private void OnSourceChanged()
        {
            _image.Source = Source;
            Reset();
        }

        private void BuildToolbar()
        {
            _toolbar.Children.Clear();
            _toolbar.IsVisible = ToolbarSettings.IsVisible;
            foreach (var name in ToolbarItemNames.Where(x => _toolbarItemVisibility[x]))
            {
                var button = new Button { Text = name };
                switch (name)
                {
                    case "Save":
                        button.Clicked += (s, e) => Save();
                        break;
                    case "Reset":
                        button.Clicked += (s, e) => Reset();
                        break;
                    case "Undo":
                        button.Clicked += (s, e) =>
                        {
                            if (_shapes.Count == 0)
                                return;
                            _undone.Push(_shapes[_shapes.Count - 1]);
                            _shapes.RemoveAt(_shapes.Count - 1);
                        };
                        break;
                    case "Redo":
                        button.Clicked += (s, e) =>
                        {
                            if (_undone.Count > 0)
                                _shapes.Add(_undone.Pop());
                        };
                        break;
                }
                _toolbar.Children.Add(button);
            }
        }

        private sealed class Shape
        {
            public Shape(ShapeType type, PenSettings settings)
            {
                Type = type;
                Settings = settings;
            }

            public ShapeType Type { get; }

            public PenSettings Settings { get; }

            public List<List<Point>> Strokes { get; } = new List<List<Point>>();
        }
    }
}
