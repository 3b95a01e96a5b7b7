using System.Runtime.CompilerServices;

// The tests set the program's settings (Properties.Settings) in code: under Mono the settings
// class reads the entry program's .config, which in a test run is the runner's.
[assembly: InternalsVisibleTo("TeltaLix.Tests")]
