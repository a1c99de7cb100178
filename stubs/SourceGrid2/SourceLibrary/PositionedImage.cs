// Stand-in for SourceLibrary: an image with its place inside a rectangle.
using System.Collections.ObjectModel;
using System.Drawing;

namespace SourceLibrary.Drawing
{
    public class PositionedImage
    {
        public PositionedImage(Image image, ContentAlignment alignment)
        {
            Image = image;
            Alignment = alignment;
        }

        public Image Image { get; set; }
        public ContentAlignment Alignment { get; set; }
    }

    public class PositionedImageCollection : Collection<PositionedImage>
    {
    }
}
