/*
 * Runs the program as a Windows service through Topshelf. On Windows NT platforms, Main first
 * points the native DLL search folder at a subfolder matching the process bitness. It then hands
 * control to HostFactory.Run, which hosts AbExchangeSynchService under LocalSystem with automatic
 * start. Main returns the host's exit code as an int.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Topshelf;

namespace TeltaLix
{
    internal static class Program
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool SetDllDirectory(string path);

        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string dllName);

        public static int Main(string[] args)
        {
            // The native DLL folder is a Windows loader setting; kernel32 is not there elsewhere.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                SetNativeDllDirectory();
            // The three-minute start and ten-minute stop timeouts bound how long the service's
            // start and stop may take. The service name, not the display name, identifies the
            // service to the service control manager.
            var exitCode = HostFactory.Run(x =>
            {
                x.SetStartTimeout(TimeSpan.FromMinutes(3));
                x.SetStopTimeout(TimeSpan.FromMinutes(10));
                x.Service<AbExchangeSynchService>();
                x.RunAsLocalSystem();
                x.StartAutomatically();
                x.SetDescription("LorraTia Exchange Service");
                x.SetDisplayName("LorraTiaExchService");
                x.SetServiceName("SyviVik");
            });
            return (int)exitCode;
        }

        static void SetNativeDllDirectory()
        {
            var assemblyLocation = Assembly.GetExecutingAssembly().Location;
            string assemblyDirectory = Path.GetDirectoryName(assemblyLocation);

            // A 64-bit process uses dllx64 and a 32-bit one dllx32, both next to the executing
            // assembly, because a process can only load native DLLs of its own bitness.
            assemblyDirectory = Path.Combine(assemblyDirectory, Environment.Is64BitProcess ? "dllx64" : "dllx32");

            Console.WriteLine("Path for DLLs: " + assemblyDirectory);

            // SetDllDirectory adds this folder to the search path for later native DLL loads; a
            // failure is only written to the console, and startup continues.
            if (!SetDllDirectory(assemblyDirectory))
                Console.WriteLine("ERROR setting DLL path...");

        }
    }
}
