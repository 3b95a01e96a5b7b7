/*
 * Copies the process command-line arguments into static properties that other code reads once a
 * CommandLineArgsInit has been constructed.
 */
using System;

namespace NavigationApp.Infrastructure.Interfaces
{
    public static class CommandLineArgs
    {
        public static string argAppExe { get; set; }
        public static string argModule { get; set; }
        public static string argArgumentJson { get; set; }
        public static string argEnviro { get; set; }
    }

    public class CommandLineArgsInit
    {
        public CommandLineArgsInit()
        {
            // Element 0 is the program path, so positions 1 to 3 map to module, argument JSON and
            // environment. A missing position becomes an empty string: with only a module given,
            // argArgumentJson and argEnviro are both empty.
            string[] arguments = Environment.GetCommandLineArgs();
            CommandLineArgs.argAppExe = arguments.Length > 0 ? arguments[0] : "";
            CommandLineArgs.argModule = arguments.Length > 1 ? arguments[1] : "";
            CommandLineArgs.argArgumentJson = arguments.Length > 2 ? arguments[2] : "";
            CommandLineArgs.argEnviro = arguments.Length > 3 ? arguments[3] : "";
        }
    }
}
