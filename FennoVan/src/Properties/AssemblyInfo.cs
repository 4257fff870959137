using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// SingleInstance names its mutex and its activation message after this GUID.
[assembly: Guid("95ccf38e-584d-4901-beba-dac97a37aa8d")]

// The tests drive the tray's internal form directly.
[assembly: InternalsVisibleTo("ZaldeZo.Tests")]
