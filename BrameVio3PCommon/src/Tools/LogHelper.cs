namespace BrameVio._3P.Tools.Log
{
    using System;

    /// <summary>
    /// Writes one console line per call: time, level, the caller's type and the message.
    /// </summary>
    public static class LogHelper<T>
    {
        public static void Debug(string message)
        {
            Write("DEBUG", message);
        }

        public static void Error(string message)
        {
            Write("ERROR", message);
        }

        public static void Error(string message, Exception ex)
        {
            Write("ERROR", message + " " + ex);
        }

        private static void Write(string level, string message)
        {
            Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + typeof(T).Name + " " + message);
        }
    }
}
