using System.Runtime.CompilerServices;

// The tests reach the add-ons view models (LicenseCommands, the licence plate), which are internal.
[assembly: InternalsVisibleTo("SyreFen.Tests")]
