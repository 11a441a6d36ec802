using System.Runtime.CompilerServices;

// The tests reach the internal radio classes (limits, job priorities) directly.
[assembly: InternalsVisibleTo("IxroVex.Tests")]
