// Stands in for Syncfusion.Drawing.Size of the Syncfusion packages.
namespace Syncfusion.Drawing
{
    /// <summary>
    /// A width and a height, as the image size Syncfusion reports for a picture.
    /// </summary>
    public struct Size
    {
        public Size(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public float Width { get; set; }

        public float Height { get; set; }
    }
}
