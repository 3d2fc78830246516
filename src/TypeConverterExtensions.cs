/*
 * Casts any object to T with a plain cast, converting nothing.
 */
namespace MagnuM
{
    public static class TypeConverterExtensions
    {
        public static T To<T>(this object val)
        {
            return (T)val;
        }
    }
}
