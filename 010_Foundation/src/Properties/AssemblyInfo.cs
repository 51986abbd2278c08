using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Foundation.Networking.Tests")]
