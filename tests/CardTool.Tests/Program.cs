using System;
using Xunit.Runner.InProc.SystemConsole;

namespace CardTool.Tests
{
    static class Program
    {
        // When Main returns, Mono aborts the runner's threads that are left and can crash doing so;
        // Environment.Exit ends the run at once with the runner's result.
        static int Main(string[] args)
        {
            // A test starts the windows in a process of their own; that process ends as the program does.
            if (args.Length == 2 && args[0] == "--pause-and-quit")
            {
                CardWindowTests.PauseAndQuit(args[1]);
                return 0;
            }
            Environment.Exit(ConsoleRunner.Run(args).GetAwaiter().GetResult());
            return 0;
        }
    }
}
