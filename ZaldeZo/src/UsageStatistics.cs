using System;
using System.Text;
using System.Security.Cryptography;

namespace ZaldeZo
{
    /// <summary>
    /// Provides information and functions for usage statistics of Elsalor.
    /// </summary>
    public class UsageParameter
    {
        public UsageParameter(string name, string value)
        {
            SetName(name);
            SetValue(value);
        }

        /// <summary>
        /// Gets name of the statistic output parameter.
        /// </summary>
        public string Name
        {
            get { return this.name; }
        }

        private void SetName(string name)
        {
            this.name = name;
        }

        private string name;

        /// <summary>
        /// Gets value of statistic output parameter.
        /// </summary>
        public string Value
        {
            get { return this.value; }
        }

        private void SetValue(string value)
        {
            this.value = value;
        }

        private string value;
    }

    /// <summary>
    /// Provides functions for recording and uploading usage events of the application.
    /// </summary>
    public static class UsageStatisticsManager
    {
        public const string ParameterSocialNetworkName = "SocialNetworkName";
        public const string ParameterSharingSource = "SharingSource";
        public const string StyleIdentifierParameter = "StyleIdentifier";

        /// <summary>
        /// This replaces the process-wide ServicePointManager callback, so it affects every HTTPS
        /// request in the app domain, not only statistics. It runs on first use of this class.
        /// </summary>
        static UsageStatisticsManager()
        {
            // validate server certificates
            System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CertificateValidationCallback);

            // generate unique ID for this process of application
            uniqueProcessID = Guid.NewGuid().ToString(StringResolver.ResolveString(-446241128));
        }

        /// <summary>
        /// Gets unique ID of this process. This value is valid until the 
        /// application is restarted.
        /// </summary>
        public static string UniqueProcessID
        {
            get { return uniqueProcessID; }
        }

        #region AddUsageInformation
        /// <summary>
        /// Adds a new usage information to be reported later.
        /// </summary>
        /// <param name="sourceID">Identifier of source/component/part that fired the event.</param>
        /// <param name="categoryID">Identifier of category for the event.</param>
        /// <param name="typeID">Identifier of event type.</param>
        public static void AddUsageInformation(int sourceID, int categoryID, int typeID)
        {
            AddUsageInformation(sourceID, categoryID, typeID, null);
        }

        /// <summary>
        /// Adds a new usage information to be reported later.
        /// </summary>
        /// <param name="sourceID">Identifier of source/component/part that fired the event.</param>
        /// <param name="categoryID">Identifier of category for the event.</param>
        /// <param name="typeID">Identifier of event type.</param>
        /// <param name="parameters">Extra details of the event.</param>
        public static void AddUsageInformation(int sourceID, int categoryID, int typeID, params UsageParameter[] parameters)
        {
            // When the user opts out, nothing is recorded, not even the process record.
            if (!Configuration.Instance.Statistics.SendAnonymousUsageData)
                return;
            
            // send process start information
            ReportProcessStart();

            // create event information
            StringBuilder information = new StringBuilder();
            DateTime now = DateTime.Now;
            // Parts are local time and not zero-padded. For example, month 3 is written as "3",
            // not "03".
            string dateTime = string.Format("{0}-{1}-{2} {3}:{4}:{5}", now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
            // Record layout is a header, then "key:value|" lines, then "||", then "name^value|"
            // parameter lines, then "|" and the "|$|" terminator.
            information.AppendLine("|Event||");
            // ProductID here is a fresh random number for each record, not productID. productID is
            // sent as AppID in the process record.
            information.AppendFormat("{0}:{1}|", "ProductID", GenerateProcessID()).AppendLine();
            information.AppendFormat("{0}:{1}|", "UserGUID", Configuration.Instance.Statistics.UserUniqueGuid).AppendLine();
            information.AppendFormat("{0}:{1}|", "SourceID", sourceID).AppendLine();
            information.AppendFormat("{0}:{1}|", "CategoryID", categoryID).AppendLine();
            information.AppendFormat("{0}:{1}|", "TypeID", typeID).AppendLine();
            information.AppendFormat("{0}:{1}|", "DateTime", dateTime).AppendLine();
            information.AppendFormat("{0}:{1}|", "ProcessID", uniqueProcessID).AppendLine();
            information.AppendLine("||");
            // event parameters
            if (parameters != null)
            {
                foreach (UsageParameter parameter in parameters)
                {
                    information.AppendFormat("{0}^{1}|", parameter.Name, parameter.Value).AppendLine();
                }
            }
            information.AppendLine("|");
            information.AppendLine("|$|");
            
            // add event object to the list and save it
            lock (objectLock)
            {
                Configuration.Instance.Statistics.UsageInformationEvents += information.ToString();
                Configuration.Instance.StatisticsDataChanged = true;
            }

            // check to report usage events
            CheckReportingUsageInformation();
        }

        /// <summary>
        /// The process record is written once per process. ClearUsageInformation resets the flag,
        /// so the next event writes it again.
        /// </summary>
        private static void ReportProcessStart()
        {
            // check if procees info were already sent
            if (informationProcessesSent)
                return;

            // create start information
            StringBuilder information = new StringBuilder();
            information.AppendFormat("|Process||").AppendLine();
            information.AppendFormat("{0}:{1}|", "ProductID", GenerateProcessID()).AppendLine();
            information.AppendFormat("{0}:{1}|", "ProcessID", uniqueProcessID).AppendLine();
            information.AppendFormat("{0}:{1}|", "AppID", productID).AppendLine();
            information.AppendFormat("{0}:{1}|", "AppVersion", System.Windows.Forms.Application.ProductVersion).AppendLine();
            information.AppendFormat("{0}:{1}|", "OSVersion", System.Environment.OSVersion.Version.ToString()).AppendLine();
            information.AppendFormat("{0}:{1}|", "Language", System.Windows.Forms.Application.CurrentCulture.ThreeLetterISOLanguageName).AppendLine();
            information.AppendFormat("||").AppendLine();

            // lock process object to prevent multiple-thread access
            lock (objectLock)
            {
                // The lock keeps this append from interleaving with SendUsageInformation taking
                // and emptying the buffers.
                Configuration.Instance.Statistics.UsageInformationProcesses += information.ToString();
                Configuration.Instance.StatisticsDataChanged = true;
                informationProcessesSent = true;
            }
        }

        // generate a random string of numbers
        private static string GenerateProcessID()
        {
            // A new value is made on every call, so two records never share it by design.
            return ValueGenerator.GenerateRandomInt(1, 32767).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        #endregion

        #region Events
        /// <summary>
        /// Sends at most once per day, because a send moves the report date one day ahead. An empty
        /// or unparsable date leaves specifiedDate at DateTime.MinValue, so the report happens at
        /// once.
        /// </summary>
        private static void CheckReportingUsageInformation()
        {
            lock (checkReportingLock)
            {
                // get current date
                DateTime date = DateTime.Now;

                // get specified date to report usage events
                DateTime specifiedDate;
                DateTime.TryParse(Configuration.Instance.Statistics.DateToReportUsage, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out specifiedDate);

                // compare current date with specified one
                if (date.CompareTo(specifiedDate) > 0)
                {
                    // send usage information
                    SendUsageInformation();

                    // increment time to report usage
                    DateTime nextDateToReport = date.AddDays(1);
                    // Stored with the invariant culture so the parse above reads it back.
                    Configuration.Instance.Statistics.DateToReportUsage = nextDateToReport.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Sends stored usage information to web server to be saved.
        /// </summary>
        public static void SendUsageInformation()
        {
            SendUsageInformation(false);
        }

        /// <summary>
        /// Sends stored usage information to web server to be saved.
        /// </summary>
        /// <param name="wait">Specifies if program waits for response from web server.</param>
        public static void SendUsageInformation(bool wait)
        {
            // don't send usage information if user refused to do so
            if (!Configuration.Instance.Statistics.SendAnonymousUsageData)
                return;

            // check availability of usage events
            if (string.IsNullOrEmpty(Configuration.Instance.Statistics.UsageInformationEvents))
                return;

            // avoid multiple sendings of information
            if (sendingInformation)
                return;

            // Cleared only in poster_GotResponse or poster_Error, so a post that never completes
            // blocks later sends.
            sendingInformation = true;

            // get usage events
            string requestValue = null;
            // The batch is taken and emptied under one lock, so events added afterwards go to the
            // next batch. A failed post does not put this batch back.
            lock (objectLock)
            {
                // Process records come first, then events, separated by a space inside a versioned
                // element.
                requestValue = string.Format("<UsageEvents Version=\"1\">{0} {1}</UsageEvents>", Configuration.Instance.Statistics.UsageInformationProcesses, Configuration.Instance.Statistics.UsageInformationEvents);
                Configuration.Instance.Statistics.UsageInformationProcesses = string.Empty;
                Configuration.Instance.Statistics.UsageInformationEvents = string.Empty;
                Configuration.Instance.StatisticsDataChanged = true;
            }

            // prepare data poster
            WebDataPoster poster = new WebDataPoster(usageWebServiceAddress, 60000);
            poster.AddParameter("pid", ProductID.ToString(System.Globalization.CultureInfo.InvariantCulture));
            poster.AddParameter("appVersion", System.Windows.Forms.Application.ProductVersion);
            poster.AddParameter("minServerVersion", "1");
            // The events are encrypted and posted as a file part.
            poster.AddParameter("usageEvents", new PosterParameter(Cryptography.EncryptRJ256(requestValue), "App_Data"));

            // prepare security parameters
            string nonce = ValueGenerator.GenerateRandomString(32);
            poster.AddParameter("nonce", nonce);
            // The crc is the MD5 hex of the key followed by this send's random nonce, so each
            // request carries a different value.
            poster.AddParameter("crc", CalculateCrc(nonce, Cryptography.SecureStringToString(requestKey)));

            // register events
            poster.Error += new EventHandler<WebDataPoster.ExceptionEventArgs>(poster_Error);
            // Handlers are attached before sending, so the blocking Send can raise them.
            poster.GotResponse += new EventHandler<WebDataPoster.ResponseEventArgs>(poster_GotResponse);

            // send information
            if (wait)
            {
                // A synchronous send throws its error, which is handled as the event would be.
                try
                {
                    poster.Send();
                }
                catch (Exception ex)
                {
                    poster_Error(poster, new WebDataPoster.ExceptionEventArgs(ex));
                }
            }
            else
            {
                // BeginSend returns at once, and the handlers run when the post finishes.
                poster.BeginSend();
            }
        }

        /// <summary>
        /// Resets usage information.
        /// </summary>
        public static void ClearUsageInformation()
        {
            // The flag is reset with the buffers so the next event writes a new process record.
            lock(objectLock)
            {
                Configuration.Instance.Statistics.UsageInformationEvents = string.Empty;
                Configuration.Instance.Statistics.UsageInformationProcesses = string.Empty;
                Configuration.Instance.StatisticsDataChanged = true;
                informationProcessesSent = false;
            }
        }

        // process received results from web server
        private static void poster_GotResponse(object sender, WebDataPoster.ResponseEventArgs e)
        {
            // avoid multiple sendings of information
            sendingInformation = false;
            
            // check result
            string resultsString = e.Response;

            // deserialize program results
            StatisticsResult results = null;
            // An empty or unparsable response is ignored.
            if (!string.IsNullOrEmpty(resultsString))
            {
                try
                {
                    System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(StatisticsResult));
                    
                    System.IO.TextReader reader = new System.IO.StringReader(resultsString);
                    results = serializer.Deserialize(reader) as StatisticsResult;
                    serializer = null;
                    reader.Close();
                }
                catch
                {
                    results = null;
                }
            }

            // check and process results
            if (results != null && results.Responses != null)
            {
                foreach (StatisticsResponseBase response in results.Responses)
                {
                    // if an error is present
                    if (response.Status == StatisticsResponseStatus.Failed && response.Error != null)
                    {
                        // Codes with no matching enum value fall through the switch.
                        StatisticsResponseErrors error = (StatisticsResponseErrors)response.Error.Code;
                        switch (error)
                        {
                            // The event is recorded before disabling, because AddUsageInformation
                            // records nothing once SendAnonymousUsageData is false.
                            case StatisticsResponseErrors.SystemInactive:    // system is not active
                                // add event information
                                AddUsageInformation(0, 0, 2, new UsageParameter("Description", response.Error.Message));
                                // set system to inactive
                                Configuration.Instance.Statistics.SendAnonymousUsageData = false;
                                break;
                            // The date is pushed back before adding the event, so the report check
                            // inside AddUsageInformation does not send at once. It is stored with
                            // the invariant culture, as the report check reads it.
                            case StatisticsResponseErrors.SuspendedForOneWeek:    // system is suspended and does not send its statistics
                                // change time of next sendings of events
                                Configuration.Instance.Statistics.DateToReportUsage = DateTime.Now.AddDays(7.0).ToString(System.Globalization.CultureInfo.InvariantCulture);
                                // add event information
                                AddUsageInformation(0, 0, 3, new UsageParameter("Description", response.Error.Message));
                                break;
                            case StatisticsResponseErrors.SuspendedForOneMonth:    // system is suspended and does not send its statistics
                                // change time of next sendings of events
                                Configuration.Instance.Statistics.DateToReportUsage = DateTime.Now.AddMonths(1).ToString(System.Globalization.CultureInfo.InvariantCulture);
                                // add event information
                                AddUsageInformation(0, 0, 4, new UsageParameter("Description", response.Error.Message));
                                break;
                        }
                    }
                }
            }

            // for now, we don't care about server errors
        }

        // process errors caused in web transfers
        private static void poster_Error(object sender, WebDataPoster.ExceptionEventArgs e)
        {
            // These lengths cover only data queued since the failed batch was taken.
            // sendingInformation stays true while the error event is added, so the nested check
            // cannot start another send.
            int usageInformationEventsLength = 0;
            int usageInformationProcessesLength = 0;
            lock (objectLock)
            {
                usageInformationEventsLength = Configuration.Instance.Statistics.UsageInformationEvents.Length;
                usageInformationProcessesLength = Configuration.Instance.Statistics.UsageInformationProcesses.Length;
            }
            // add event information
            AddUsageInformation(0, 0, 1, new UsageParameter("Description", e.Exception.Message), new UsageParameter("Length", (usageInformationEventsLength + usageInformationProcessesLength).ToString(System.Globalization.CultureInfo.InvariantCulture)));

            // avoid multiple sendings of information
            sendingInformation = false;
        }
        #endregion

        #region CRC
        // calculate crc for anti-replay functions
        private static string CalculateCrc(string value, string key)
        {
            // The key comes before the value, and the order must match what the server hashes.
            string text = string.Format("{0}{1}", key, value);

            return CalculateMd5Hash(text);
        }

        // calculate MD5 hash of a string
        private static string CalculateMd5Hash(string input)
        {
            // step 1, calculate MD5 hash from input
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // ASCII turns non-ASCII characters into '?' before hashing.
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(input);
            bytes = md5.ComputeHash(bytes);

            // step 2, convert byte array to hex string
            string result = string.Empty;
            // Two lowercase hex digits per byte, so the 16-byte MD5 becomes 32 characters.
            for (int i = 0; i < bytes.Length; i++)
                result += bytes[i].ToString("x2");

            return result;
        }

        // accept only certificates without ssl policy errors
        private static bool CertificateValidationCallback(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors error)
        {
            // Any chain, name or availability error rejects the connection, for every HTTPS
            // request in the process.
            return error == System.Net.Security.SslPolicyErrors.None;
        }
        #endregion

        #region Fields
        /// <summary>
        /// objectLock guards both usage buffers and informationProcessesSent. checkReportingLock
        /// serializes the report-date check.
        /// </summary>
        private static object objectLock = new object();
        private static object checkReportingLock = new object();
        private static bool informationProcessesSent = false;
        private static string uniqueProcessID = null;
        private static string usageWebServiceAddress = Services.ServerAddress("ELSALOR_USAGE_URL", "https://usage.example/App/Server/EventLog.mvc/Collect");
        private static System.Security.SecureString privateKey = Cryptography.StringToSecureString("YOUR_PRIVATE_KEY");
        private static System.Security.SecureString publicKey = Cryptography.StringToSecureString("YOUR_PUBLIC_KEY");
        private static System.Security.SecureString requestKey = Cryptography.StringToSecureString("YOUR_REQUEST_KEY");
        private static bool sendingInformation = false;
        private static int productID = 1;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets ID of the product.
        /// </summary>
        public static int ProductID
        {
            // Defaults to 1. It is sent as "pid" with each batch and as AppID in process records.
            get { return productID; }
            set { productID = value; }
        }
        #endregion
    }
}
