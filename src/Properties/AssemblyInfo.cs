// The tests reach the library's internal classes (the podcast views, requests and stores) as its own code does.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("IxroVex.Tests")]
