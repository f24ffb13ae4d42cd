// Stands in for the internal wiring of the Microsoft.AppCenter package.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Microsoft.AppCenter.Crashes")]
