using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("SelneNia.Tests")]
