// Stand-in for ManicTime's SDK (Finkit.ManicTime.Shared.Logging): writes each entry to standard error.
using System;

namespace Finkit.ManicTime.Shared.Logging
{
    /// <summary>The host's log.</summary>
    public static class ApplicationLog
    {
        /// <summary>Writes an error.</summary>
        public static void WriteError(Exception exception)
        {
            Console.Error.WriteLine("error: " + exception.Message);
        }

        /// <summary>Writes a piece of information.</summary>
        public static void WriteInfo(string message)
        {
            Console.Error.WriteLine("info: " + message);
        }
    }
}
