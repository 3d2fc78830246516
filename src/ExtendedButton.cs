using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace MagnuM
{
    /// <summary>
    /// A button with a pressed colour, an image for each state, and a long press the platform
    /// reports through SendLongPress.
    /// </summary>
    public class ExtendedButton : Button
    {
        public Color NormalBackgroundColor { get; set; }

        public Color SelectedBackgroundColor { get; set; }

        public ImageSource Source { get; set; }

        public ImageSource SelectedSource { get; set; }

        public bool EnableLongPress { get; set; }

        public event EventHandler LongPress;

        /// <summary>
        /// Called by the platform when the button is held. A handler may clear Handled; the
        /// result tells the platform whether the press was used up, or should count as a tap.
        /// </summary>
        public bool SendLongPress()
        {
            if (!EnableLongPress || LongPress == null)
                return false;

            var args = new HandledEventArgs(true);
            LongPress(this, args);
            return args.Handled;
        }
    }

    /// <summary>
    /// A button that shows its image above its text.
    /// </summary>
    public class ImageButton : Button
    {
    }
}
