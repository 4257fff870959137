/*
 * Runs the client classes against a local server process started per test by ServersStandIn,
 * checking what that server writes into its own folder. PostUsage encrypts usage events, signs
 * them with an MD5 hash of a key plus a random nonce, and parses the XML reply; the two usage
 * tests differ only in the key. Environment variables point ExceptionReporter and
 * ElsalorSoftwareUpdater at the local address. The update tests cover finding, downloading and
 * deleting a setup, and comparing versions by number.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using Xunit;
using ZaldeZo;

public class ServerJobsTests
{
    /// <summary>
    /// Posts a batch of usage events the way UsageStatisticsManager.SendUsageInformation does
    /// (its class stops on the hidden Guid format before posting) and reads the reply as it does.
    /// </summary>
    private static StatisticsResponseBase PostUsage(ServersStandIn server, string events, string key)
    {
        // Timeout of 60000 ms for the post.
        WebDataPoster poster = new WebDataPoster(server.Address + "App/Server/EventLog.mvc/Collect", 60000);
        poster.AddParameter("pid", "2");
        poster.AddParameter("appVersion", "1.0.0.0");
        poster.AddParameter("minServerVersion", "1");
        // The events are encrypted with EncryptRJ256 before sending; the server is expected to
        // decrypt them.
        poster.AddParameter("usageEvents", new PosterParameter(Cryptography.EncryptRJ256(events), "App_Data"));
        string nonce = ValueGenerator.GenerateRandomString(32);
        poster.AddParameter("nonce", nonce);
        // The hash covers key then nonce, so a wrong key or a changed nonce breaks it on the
        // server side.
        poster.AddParameter("crc", Cryptography.GetMD5HashFromASCIIString(key + nonce));
        StatisticsResult result = (StatisticsResult)new XmlSerializer(typeof(StatisticsResult)).Deserialize(new StringReader(poster.Send()));
        // The server echoes the nonce back as Ticket, tying the reply to this request.
        Assert.Equal(nonce, result.Ticket);
        return result.Responses[0];
    }

    [Fact]
    public void UsageEventsArriveDecrypted()
    {
        string events = "<UsageEvents Version=\"1\">|Process||\r\nAppID:2|\r\n|| |Event||\r\nTypeID:3|\r\n||\r\n|\r\n|$|\r\n</UsageEvents>";
        using (ServersStandIn server = new ServersStandIn())
        {
            Assert.Equal(StatisticsResponseStatus.OK, PostUsage(server, events, "YOUR_REQUEST_KEY").Status);
            // The server is expected to write a header line with pid and appVersion, then the
            // decrypted events and a CRLF, so exact equality proves the events were decrypted
            // intact.
            Assert.Equal("pid 2, appVersion 1.0.0.0:\r\n" + events + "\r\n", File.ReadAllText(Path.Combine(server.Folder, "usage", "events.txt")));
        }
    }

    [Fact]
    public void UsageErrorIsReadFromTheReply()
    {
        using (ServersStandIn server = new ServersStandIn())
        {
            // A key the server does not accept must give Failed with InvalidHash and no events
            // file.
            StatisticsResponseBase response = PostUsage(server, "<UsageEvents Version=\"1\"> </UsageEvents>", "another key");
            Assert.Equal(StatisticsResponseStatus.Failed, response.Status);
            Assert.Equal(StatisticsResponseErrors.InvalidHash, (StatisticsResponseErrors)response.Error.Code);
            Assert.False(File.Exists(Path.Combine(server.Folder, "usage", "events.txt")));
        }
    }

    [Fact]
    public void CrashReportIsKept()
    {
        Exception crash;
        // The exception is thrown and caught so it carries a stack trace, as a real crash would.
        try { throw new InvalidOperationException("The mosaic broke."); }
        catch (Exception ex) { crash = ex; }
        using (ServersStandIn server = new ServersStandIn())
        {
            Environment.SetEnvironmentVariable("ELSALOR_REPORT_URL", server.Address + "systemservice/exception.asmx/Report");
            new ExceptionReporter(crash, 2, "user-guid", null).Send();
            // The first report the server keeps is expected as 1.txt.
            string report = File.ReadAllText(Path.Combine(server.Folder, "reports", "1.txt"));
            Assert.Contains("Message: The mosaic broke.\r\n", report);
            // With null as the fourth argument the report is expected to carry an empty UUID line.
            Assert.Contains("UserID: user-guid\r\nUUID: \r\nProductID: 2\r\n", report);
        }
        // With the server gone the post's error is thrown.
        Assert.Throws<System.Net.WebException>(() => new ExceptionReporter(crash, 2, "user-guid", null).Send());
    }

    /// <summary>
    /// The tray's path: a check finds the update, the updater downloads its setup and keeps it
    /// for the Update item and balloon, which stops on the usage event it records then.
    /// /deleteupdater then deletes the setup.
    /// </summary>
    [Fact]
    public void UpdateIsFoundAndDownloaded()
    {
        using (ServersStandIn server = new ServersStandIn())
        {
            Directory.CreateDirectory(Path.Combine(server.Folder, "update"));
            File.WriteAllText(Path.Combine(server.Folder, "update", "ElsalorSetup_99.0.0.0.exe"), "new setup");
            Environment.SetEnvironmentVariable("ELSALOR_UPDATE_URL", server.Address + "update");
            // Configuration reads its program files folder from this variable.
            Environment.SetEnvironmentVariable("IqoqKNfjjagn", Environment.GetEnvironmentVariable("IqoqKNfjjagn") ?? Path.GetTempPath());
            ElsalorSoftwareUpdater updater = new ElsalorSoftwareUpdater();
            UpdateDetailsEventArgs found = null;
            UpdateFailedEventArgs stop = null;
            ManualResetEvent done = new ManualResetEvent(false);
            // When an update is found the handler starts the download at once; when none is found
            // it signals done.
            updater.UpdateDetailsFound += (sender, e) => { found = e; if (e.HasUpdate) updater.BeginUpdate(e.Details); else done.Set(); };
            // A failed installation also signals done, so the wait ends on either outcome.
            updater.UpdateInstallationFailed += (sender, e) => { stop = e; done.Set(); };
            updater.BeginCheckForUpdates(true);
            Assert.True(done.WaitOne(20000));
            Assert.True(found.HasUpdate);
            Assert.Equal("99.0.0.0", found.Details.LatestVersion);
            // The test expects the installation step to fail with TypeInitializationException
            // after the download.
            Assert.IsType<TypeInitializationException>(stop.Exception);
            string installer = Path.Combine(Path.GetTempPath(), "ElsalorSetup_99.0.0.0.exe");
            // The downloaded setup keeps the server's file name, sits in the temp folder and is
            // recorded in Configuration.Instance.UpdaterPath.
            Assert.Equal(installer, Configuration.Instance.UpdaterPath);
            Assert.Equal("new setup", File.ReadAllText(installer));
            SoftwareUpdater.DeleteUpdater(Configuration.Instance.UpdaterPath);
            Assert.False(File.Exists(installer));
        }
    }

    /// <summary>
    /// Compared as strings "1.9" would sort after "1.10"; by number 1.10 is newer, so 1.9 sees an
    /// update and 1.10 does not.
    /// </summary>
    [Fact]
    public void UpdateVersionsCompareByNumber()
    {
        using (ServersStandIn server = new ServersStandIn())
        {
            Directory.CreateDirectory(Path.Combine(server.Folder, "update"));
            File.WriteAllText(Path.Combine(server.Folder, "update", "ElsalorSetup_1.10.0.0.exe"), "setup");
            Func<Version, bool> hasUpdate = current =>
            {
                SoftwareUpdater updater = new SoftwareUpdater(server.Address + "update", current);
                bool? found = null;
                updater.UpdateDetailsFound += (sender, e) => found = e.HasUpdate;
                updater.BeginCheckForUpdates();
                // Polls up to 200 times 100 ms, 20 s in all; if no answer came, found.Value throws
                // InvalidOperationException.
                for (int wait = 0; found == null && wait < 200; wait++)
                    Thread.Sleep(100);
                return found.Value;
            };
            Assert.True(hasUpdate(new Version(1, 9, 0, 0)));
            Assert.False(hasUpdate(new Version(1, 10, 0, 0)));
        }
    }

    /// <summary>
    /// The download SlimDXDownloadDialog makes (the dialog itself stops before it, on its missing
    /// form resources and then on its usage event).
    /// </summary>
    [Fact]
    public void SlimDxSetupIsDownloaded()
    {
        using (ServersStandIn server = new ServersStandIn())
        {
            File.WriteAllText(Path.Combine(server.Folder, "SlimDX_Setup.msi"), "SlimDX runtime");
            StreamDownloader downloader = new StreamDownloader(server.Address + "SlimDX_Setup.msi");
            downloader.BeginDownloadAndWait();
            // Rewinds the stream so the read starts at its first byte, whatever position the
            // download left.
            downloader.DownloadedStream.Position = 0;
            Assert.Equal("SlimDX runtime", new StreamReader(downloader.DownloadedStream).ReadToEnd());
        }
    }
}
