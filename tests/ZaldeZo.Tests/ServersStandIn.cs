/*
 * Starts Servers.exe under mono on a free loopback port with a new data folder, and treats its
 * first line of standard output as the sign that it is listening. The port comes from briefly
 * binding port 0 so the operating system picks one. Dispose kills the process if it still runs,
 * waits up to five seconds and deletes the data folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

/// <summary>
/// Runs the server stand-in (stubs/servers) on a free 127.0.0.1 port, keeping its data in a new
/// folder, until disposed.
/// </summary>
internal sealed class ServersStandIn : IDisposable
{
    public readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    public readonly string Address;
    private readonly Process process;

    public ServersStandIn()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Directory.CreateDirectory(Folder);
        string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Servers.exe");
        process = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\"", exe, port, Folder)) { UseShellExecute = false, RedirectStandardOutput = true });
        // A null line means standard output closed without a line, so the process gave no sign of
        // listening.
        Task<string> listening = process.StandardOutput.ReadLineAsync();
        if (!listening.Wait(20000) || listening.Result == null)
        {
            // The process and folder are cleaned up before throwing, since the caller never gets
            // an instance to dispose.
            Dispose();
            throw new TimeoutException("The server stand-in did not start.");
        }
        Address = "http://127.0.0.1:" + port + "/";
    }

    public void Dispose()
    {
        if (!process.HasExited)
            process.Kill();
        process.WaitForExit(5000);
        process.Dispose();
        Directory.Delete(Folder, true);
    }
}
