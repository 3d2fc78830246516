// Stand-in for the MT3.Util logger (not served by any registry here): writes to standard error.
using System;

namespace MT3.Util
{
    public static class Logger
    {
        public static void Error(string message)
        {
            Console.Error.WriteLine("Error: " + message);
        }
    }
}
