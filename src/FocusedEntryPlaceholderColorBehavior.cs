/*
 * Turns an attached Entry's placeholder gray while it has focus and black when it loses focus,
 * handling both focus events with a single method.
 */
using Xamarin.Forms;

namespace MagnuM
{
    public class FocusedEntryPlaceholderColorBehavior : Behavior<Entry>
    {
        public FocusedEntryPlaceholderColorBehavior()
        {

        }

        protected override void OnAttachedTo(Entry entry)
        {
            entry.Focused += OnEntryChangeFocused;
            entry.Unfocused += OnEntryChangeFocused;
            base.OnAttachedTo(entry);
        }
		protected override void OnDetachingFrom(Entry entry)
        {
            // Both handlers come off on detach, so the entry stops calling this behavior once the
            // behavior is removed.
            entry.Focused -= OnEntryChangeFocused;
            entry.Unfocused -= OnEntryChangeFocused;
            base.OnDetachingFrom(entry);
        }
        /// <summary>
        /// One handler serves both events, and IsFocused tells whether focus was gained or lost.
        /// </summary>
        void OnEntryChangeFocused(object sender, FocusEventArgs args)
        {
            ((Entry)sender).PlaceholderColor = args.IsFocused ? Color.Gray : Color.Black;
        }
    }
}
