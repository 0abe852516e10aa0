// Stand-in for the host terminal's log service: writes each entry to the console.
using System;

namespace Puzzle.Interfaces.Infrastructure
{
    public interface ICommonLogs
    {
        void Error(object sender, Exception ex);

        void Debug(object sender, string message);
    }

    public class ConsoleLogs : ICommonLogs
    {
        public void Error(object sender, Exception ex)
        {
            Console.WriteLine($"[Error] {sender?.GetType().Name}: {ex}");
        }

        public void Debug(object sender, string message)
        {
            Console.WriteLine($"[Debug] {sender?.GetType().Name}: {message}");
        }
    }
}
