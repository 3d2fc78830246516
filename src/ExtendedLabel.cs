/*
 * Subclasses Label with an empty constructor and no added members.
 */
using Xamarin.Forms;

namespace MagnuM
{
    public class ExtendedLabel : Label
    {
        public ExtendedLabel()
        {
        }
    }
}
