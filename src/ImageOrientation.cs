/*
 * Where an image sits: left, top, right, bottom or centered.
 */
namespace MagnuM
{
    public enum ImageOrientation
    {
        ImageToLeft,
        ImageOnTop,
        ImageToRight,
        ImageOnBottom,
        ImageCentered
    }
}
