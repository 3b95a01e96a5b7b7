using System.Reflection;

// The service name (Topshelf UseAssemblyInfoForServiceInfo) and the version that Start logs.
[assembly: AssemblyTitle("APX Service")]
[assembly: AssemblyDescription("Payment service: PayNow statuses and payments, recurring payments.")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("APX_Service.Tests")]
