/*
 * Android cache of Typeface objects under string keys, with store, remove and retrieve operations.
 */
using Android.Graphics;

namespace MagnuM.Droid
{
    public interface ITypefaceCache
    {
        void StoreTypeface(string key, Typeface typeface);
        void RemoveTypeface(string key);
        Typeface RetrieveTypeface(string key);
    }
}
