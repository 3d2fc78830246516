using System;

namespace MagnuM
{
    /// <summary>
    /// Bit operations on a system's raw State, with EMotoState or EBikeState flags.
    /// </summary>
    public static class StateExtensions
    {
        public static bool Is<T>(this ulong state, T flag) where T : struct
        {
            var bits = Convert.ToUInt64(flag);
            return (state & bits) == bits;
        }

        public static ulong On<T>(this ulong state, T flag) where T : struct
        {
            return state | Convert.ToUInt64(flag);
        }

        public static ulong Off<T>(this ulong state, T flag) where T : struct
        {
            return state & ~Convert.ToUInt64(flag);
        }

        public static void StateOn<T>(this IAlarmSystem system, T flag) where T : struct
        {
            system.State = system.State.On(flag);
        }

        public static void StateOff<T>(this IAlarmSystem system, T flag) where T : struct
        {
            system.State = system.State.Off(flag);
        }

        public static bool StateIs<T>(this IAlarmSystem system, T flag) where T : struct
        {
            return system.State.Is(flag);
        }

        /// <summary>
        /// Reads a number with either a point or a comma as the separator; 0 when there is none.
        /// </summary>
        public static double ToDouble(this string value)
        {
            double result = 0;
            ValueConverter.TryConvertStringToDouble(value, ref result);
            return result;
        }
    }
}
