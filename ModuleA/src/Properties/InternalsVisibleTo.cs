// The module's internal start-up steps (InitializeHD) are run by its tests.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("ModuleA.Tests")]
