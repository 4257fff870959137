/*
 * Exercises the network helpers against loopback sockets. Serve runs a one-connection raw TCP
 * server on a background thread, scripted per test, and NoServer yields a port with no listener.
 * The tests cover an encrypt and decrypt round trip, downloads that fail or are aborted, form
 * posting, a failed update check, and the crash dialog when its report cannot be sent. Background
 * work is awaited by polling with Thread.Sleep up to a fixed number of tries.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;
using ZaldeZo;

public class NetworkFaultsTests
{
    /// <summary>
    /// A server on 127.0.0.1 that serves one connection with the given handler.
    /// </summary>
    private static string Serve(Action<Socket> serve)
    {
        // Port 0 lets the system pick a free port, read back from LocalEndpoint.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // Accepts exactly one connection, runs the handler, then stops listening. The thread is a
        // background one so a stuck handler does not keep the process alive.
        new Thread(() => { using (Socket socket = listener.AcceptSocket()) serve(socket); listener.Stop(); }) { IsBackground = true }.Start();
        return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
    }

    /// <summary>
    /// An address where nothing listens.
    /// </summary>
    private static string NoServer()
    {
        // Starting and stopping reserves a free port number; after Stop nothing listens there, so
        // connections to it are refused.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        listener.Stop();
        return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
    }

    [Fact]
    public void EncryptedPhotoComesBackUnchanged()
    {
        System.Security.SecureString key = Cryptography.StringToSecureString("Key4Data");
        byte[] photo = { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x10, 0x80, 0xC3, 0x28, 0xFE };
        Stream encrypted = Cryptography.EncryptStream(new MemoryStream(photo), key);
        // The result of DecryptFile is cast to MemoryStream, so the test also expects that type.
        Assert.Equal(photo, ((MemoryStream)Cryptography.DecryptFile(encrypted, key)).ToArray());
    }

    [Fact]
    public void FailedDownloadLeavesTheDownloaderUsable()
    {
        StreamDownloader downloader = new StreamDownloader(NoServer());
        // Two downloads in a row: the second shows the first failure left the downloader able to
        // start again. Both fail, so no stream is kept.
        downloader.BeginDownloadAndWait();
        downloader.BeginDownloadAndWait();
        Assert.Null(downloader.DownloadedStream);
    }

    [Fact]
    public void AbortedDownloadClosesItsConnection()
    {
        bool? closed = null;
        StreamDownloader downloader = new StreamDownloader(Serve(socket =>
        {
            socket.Receive(new byte[4096]);
            // Promises 100000 bytes but sends 1000, so the download is still running when it is
            // aborted.
            socket.Send(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 100000\r\n\r\n" + new string('x', 1000)));
            socket.ReceiveTimeout = 10000;
            // Reads until the client lets go. A clean close (Receive returns 0) or a reset counts
            // as closed; the 10-second timeout throws another SocketException and gives false.
            try { while (socket.Receive(new byte[4096]) > 0) { } closed = true; }
            catch (SocketException e) { closed = e.SocketErrorCode == SocketError.ConnectionReset; }
        }));
        downloader.BeginDownload();
        downloader.BeginAbort();
        // Polls up to 150 x 100 ms = 15 s, longer than the server's 10 s timeout, so closed is set
        // before the assert.
        for (int wait = 0; closed == null && wait < 150; wait++)
            Thread.Sleep(100);
        Assert.True(closed);
    }

    /// <summary>
    /// A poster made without a content type posts multipart form data; a failed synchronous send
    /// throws, and a failed background send raises Error and no response.
    /// </summary>
    [Fact]
    public void PosterSendsFormDataAndReportsFailures()
    {
        string type = null;
        WebDataPoster poster = new WebDataPoster { PageURL = Serve(socket =>
        {
            StreamReader reader = new StreamReader(new NetworkStream(socket));
            int length = 0;
            // Reads headers up to the blank line, keeping Content-Type and Content-Length, then
            // drains the body so the reply comes after the whole request.
            for (string line; (line = reader.ReadLine()) != ""; )
                if (line.StartsWith("Content-Type: ")) type = line.Substring(14);
                else if (line.StartsWith("Content-Length: ")) length = int.Parse(line.Substring(16));
            reader.Read(new char[length], 0, length);
            // Answers "0", which Send is expected to return as the response text.
            socket.Send(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 1\r\nConnection: close\r\n\r\n0"));
        }) };
        poster.AddParameter("Message", "The mosaic broke.");
        Assert.Equal("0", poster.Send());
        Assert.Equal("multipart/form-data; boundary=ElsalorWebRequest", type);

        poster.PageURL = NoServer();
        // A synchronous send to a closed port throws WebException.
        Assert.Throws<WebException>(() => poster.Send());
        Exception error = null;
        string response = null;
        poster.Error += (sender, e) => error = e.Exception;
        poster.GotResponse += (sender, e) => response = e.Response;
        poster.BeginSend();
        // Polls Busy for up to 10 s. Error must receive a WebException, and GotResponse must not
        // fire.
        for (int wait = 0; poster.Busy && wait < 100; wait++)
            Thread.Sleep(100);
        Assert.IsType<WebException>(error);
        Assert.Null(response);
    }

    [Fact]
    public void FailedUpdateCheckIsReported()
    {
        SoftwareUpdater updater = new SoftwareUpdater(NoServer(), new Version(1, 0, 0, 0));
        UpdateFailedEventArgs failed = null;
        updater.UpdateInstallationFailed += (sender, e) => failed = e;
        // Polls up to 100 x 100 ms for UpdateInstallationFailed.
        updater.BeginCheckForUpdates();
        for (int wait = 0; failed == null && wait < 100; wait++)
            Thread.Sleep(100);
        Assert.IsType<WebException>(failed.Exception);
    }

    /// <summary>
    /// When the crash report can't be sent, the dialog still goes on to close or restart.
    /// </summary>
    [Fact]
    public void CrashDialogGoesOnWhenTheReportFails()
    {
        // Set to a closed port, where the test expects the dialog to send its report.
        Environment.SetEnvironmentVariable("ELSALOR_REPORT_URL", NoServer());
        CrashReportingDialog dialog = new CrashReportingDialog(new Exception("The mosaic broke."));
        bool finished = false;
        Action finish = () => finished = true;
        // WorkDelegate is a private nested type, so the Action is rebound to it with
        // CreateDelegate and SendExceptionReport is invoked by reflection. The assert right after
        // the call expects the delegate to have been called before Invoke returns.
        Type work = typeof(CrashReportingDialog).GetNestedType("WorkDelegate", BindingFlags.NonPublic);
        typeof(CrashReportingDialog).GetMethod("SendExceptionReport", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(dialog, new object[] { Delegate.CreateDelegate(work, finish.Target, finish.Method) });
        Assert.True(finished);
        dialog.Dispose();
    }
}
