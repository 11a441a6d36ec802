using System.Runtime.CompilerServices;

// The tests reach the internal classes (radio limits and job priorities, podcast views, requests and stores) directly.
[assembly: InternalsVisibleTo("IxroVex.Tests")]
