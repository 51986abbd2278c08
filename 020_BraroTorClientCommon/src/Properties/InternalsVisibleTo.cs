using System.Runtime.CompilerServices;

// The GardeRo and BraroTor clients' tests put the service connection on a loopback binding, as this part's tests do.
[assembly: InternalsVisibleTo("lorlavik.Tests")]
[assembly: InternalsVisibleTo("brarotor.Tests")]
