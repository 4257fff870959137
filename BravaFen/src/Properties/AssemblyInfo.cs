using System.Runtime.CompilerServices;

// The tests drive the screensaver's internal mosaic classes directly.
[assembly: InternalsVisibleTo("ZaldeZo.Tests")]
