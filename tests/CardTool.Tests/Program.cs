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
            Environment.Exit(ConsoleRunner.Run(args).GetAwaiter().GetResult());
            return 0;
        }
    }
}
