using System.Linq;
using System.Reflection;

/// <summary>
/// Runs the xunit console runner named by the first argument inside this program, so the code
/// under test sees a program as its entry assembly, as it does when the suite runs.
/// </summary>
internal static class Runner
{
    private static int Main(string[] args)
    {
        return (int)Assembly.LoadFrom(args[0]).EntryPoint.Invoke(null, new object[] { args.Skip(1).ToArray() });
    }
}
