// Stand-in for the four servers the suite talks to, which can't be had on this machine: the
// usage statistics collector (EventLog.mvc/Collect), the crash report service
// (exception.asmx/Report), the update check and the download server of the update and SlimDX
// setups. It serves HTTP on 127.0.0.1 and keeps what it receives in a folder:
//   mono Servers.exe PORT FOLDER
// FOLDER/usage/events.txt   the decrypted usage events, appended batch by batch
// FOLDER/reports/N.txt      one crash report per file, a "name: value" line per field
// FOLDER/update/NAME_VERSION.EXT  the published setups: the update check offers the newest
// Any file under FOLDER is downloaded by GET at its path, e.g. /SlimDX_Setup.msi.

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Serialization;
using ZaldeZo;

static class Servers
{
    // The secrets the clients hash with their random tokens (UsageStatisticsManager's request
    // key, ExceptionReporter's POS id).
    const string RequestKey = "YOUR_REQUEST_KEY";
    const string PosId = "POS_ID_PLACEHOLDER";

    static string folder;

    static void Main(string[] args)
    {
        folder = Path.GetFullPath(args[1]);
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
        listener.Start();
        Console.WriteLine("Listening on http://127.0.0.1:{0}/, keeping data in {1}", args[0], folder);
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath;
            byte[] answer;
            try
            {
                if (request.HttpMethod == "GET")
                    answer = File.ReadAllBytes(Path.Combine(folder, Uri.UnescapeDataString(path.TrimStart('/'))));
                else if (path.EndsWith("/EventLog.mvc/Collect"))
                    answer = Collect(ReadFields(request));
                else if (path.EndsWith("/exception.asmx/Report"))
                    answer = Encoding.UTF8.GetBytes(Report(ReadFields(request)));
                else
                    answer = Update(request.Url);
            }
            catch (Exception e)
            {
                context.Response.StatusCode = e is FileNotFoundException || e is DirectoryNotFoundException ? 404 : 500;
                answer = Encoding.UTF8.GetBytes(e.Message);
            }
            Console.WriteLine("{0} {1}: {2} bytes", request.HttpMethod, path, answer.Length);
            context.Response.ContentLength64 = answer.Length;
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }
    }

    /// <summary>
    /// The fields of a multipart/form-data body, by name.
    /// </summary>
    static Dictionary<string, string> ReadFields(HttpListenerRequest request)
    {
        string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
        string boundary = "--" + request.ContentType.Substring(request.ContentType.IndexOf("boundary=") + 9);
        Dictionary<string, string> fields = new Dictionary<string, string>();
        foreach (string part in body.Split(new string[] { boundary }, StringSplitOptions.None))
        {
            int name = part.IndexOf("name=\"") + 6, value = part.IndexOf("\r\n\r\n") + 4;
            if (name >= 6 && value >= 4)
                fields[part.Substring(name, part.IndexOf('"', name) - name)] = part.Substring(value, part.Length - value - 2);
        }
        return fields;
    }

    static string Field(Dictionary<string, string> fields, string name)
    {
        string value;
        return fields.TryGetValue(name, out value) ? value : null;
    }

    /// <summary>
    /// Checks the nonce's crc, decrypts the usage events and keeps them, and answers in the
    /// "responses" form that UsageStatisticsManager reads, with an error when one is found.
    /// </summary>
    static byte[] Collect(Dictionary<string, string> fields)
    {
        string nonce = Field(fields, "nonce");
        StatisticsResponseBase response = new StatisticsResponseBase { Status = StatisticsResponseStatus.OK };
        StatisticsResponseErrors error = StatisticsResponseErrors.Unknown;
        string message = null;
        if (string.IsNullOrEmpty(Field(fields, "usageEvents")))
            error = StatisticsResponseErrors.EmptyRequest;
        else if (string.IsNullOrEmpty(nonce))
            error = StatisticsResponseErrors.EmptyTicket;
        else if (Field(fields, "crc") != Cryptography.GetMD5HashFromASCIIString(RequestKey + nonce))
            error = StatisticsResponseErrors.InvalidHash;
        else
            try
            {
                string events = Cryptography.DecryptRJ256(fields["usageEvents"]).TrimEnd('\0');
                Directory.CreateDirectory(Path.Combine(folder, "usage"));
                File.AppendAllText(Path.Combine(folder, "usage", "events.txt"), string.Format("pid {0}, appVersion {1}:\r\n{2}\r\n", Field(fields, "pid"), Field(fields, "appVersion"), events));
            }
            catch (Exception e)
            {
                error = StatisticsResponseErrors.QueryExecutionFailed;
                message = e.Message;
            }
        if (error != StatisticsResponseErrors.Unknown)
        {
            response.Status = StatisticsResponseStatus.Failed;
            response.Error = new StatisticsResponseError { Code = (int)error, Message = message ?? error.ToString() };
        }
        return Serialize(new StatisticsResult { Ticket = nonce, Responses = new StatisticsResponseBase[] { response } });
    }

    /// <summary>
    /// Keeps a crash report whose hash matches its token and answers "0"; otherwise answers what
    /// is wrong, which ExceptionReporter throws.
    /// </summary>
    static string Report(Dictionary<string, string> fields)
    {
        if (Field(fields, "Hash") != Cryptography.GetMD5HashFromASCIIString(PosId + Field(fields, "HashToken")))
            return "The report's hash does not match its token.";
        string reports = Path.Combine(folder, "reports");
        Directory.CreateDirectory(reports);
        StringBuilder report = new StringBuilder();
        foreach (KeyValuePair<string, string> field in fields)
            report.AppendFormat("{0}: {1}\r\n", field.Key, field.Value);
        File.WriteAllText(Path.Combine(reports, Directory.GetFiles(reports).Length + 1 + ".txt"), report.ToString());
        return "0";
    }

    /// <summary>
    /// The update details of the newest setup in FOLDER/update, whose version ends its name.
    /// </summary>
    static byte[] Update(Uri address)
    {
        string newest = null;
        Version latest = null;
        foreach (string setup in Directory.GetFiles(Path.Combine(folder, "update")))
        {
            string name = Path.GetFileNameWithoutExtension(setup);
            Version version = new Version(name.Substring(name.LastIndexOf('_') + 1));
            if (latest == null || version > latest)
            {
                latest = version;
                newest = Path.GetFileName(setup);
            }
        }
        if (newest == null)
            throw new FileNotFoundException("No setup is published in " + Path.Combine(folder, "update"));
        return Serialize(new UpdateDetails { LatestVersion = latest.ToString(), DownloadUrl = new Uri(address, "/update/" + newest).ToString(), SetupFilename = newest });
    }

    static byte[] Serialize(object value)
    {
        MemoryStream stream = new MemoryStream();
        new XmlSerializer(value.GetType()).Serialize(stream, value);
        return stream.ToArray();
    }
}
