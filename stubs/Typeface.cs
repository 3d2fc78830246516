// Stand-in for Android.Graphics.Typeface (the Android platform is not here): the type only, as
// the typeface cache interface names it.
namespace Android.Graphics
{
    public class Typeface
    {
    }
}
