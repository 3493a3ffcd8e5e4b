/*
 * Writes each debug message as a line on the console.
 */
using System;

namespace ValviRel
{
    public class Log
    {
        public static void Debug(string message)
        {
            Console.WriteLine(message);
        }
    }
}
