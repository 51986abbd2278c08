using System.Runtime.CompilerServices;

// The GardeRo client's tests put the service connection on a loopback binding, as this part's tests do.
[assembly: InternalsVisibleTo("lorlavik.Tests")]
