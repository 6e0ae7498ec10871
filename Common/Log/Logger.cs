using System;
using System.Diagnostics;
using System.Linq;

namespace Common.Log
{
    /// <summary>
    /// Writes device messages and exceptions to the trace listeners.
    /// </summary>
    public class Logger
    {
        public void NewMessage(string message, MessageType type, int level = 0)
        {
            Trace.WriteLine(string.Format("{0:HH:mm:ss.fff} {1} {2}{3}", DateTime.Now, type, new string(' ', level * 2), message));
        }

        public void WriteException(Exception ex)
        {
            NewMessage(ex.ToString(), MessageType.Error);
        }

        /// <summary>
        /// Hex bytes separated by spaces, e.g. 53 00 0D.
        /// </summary>
        public static string BytesToString(byte[] bytes)
        {
            return bytes == null ? string.Empty : string.Join(" ", bytes.Select(b => b.ToString("X2")));
        }
    }
}
