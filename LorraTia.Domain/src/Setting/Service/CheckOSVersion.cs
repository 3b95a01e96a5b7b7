using System;

namespace LorraTia.Domain.Setting.Service
{
    /// <summary>The operating system this program runs on.</summary>
    public class CheckOSVersion
    {
        public OperatingSystem EnviroOS_Method()
        {
            return Environment.OSVersion;
        }
    }
}
