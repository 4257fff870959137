/*
 * Serializable holder of usage-reporting settings; the user GUID is generated on first read when
 * empty.
 */
using System;

using System.Globalization;

using System.Xml.Serialization;

namespace ZaldeZo
{
    [Serializable()]
    public class Statistics

    {
        #region properties
        public string UserUniqueGuid
        {
            get
            {
                if (String.IsNullOrEmpty(m_UserUniqueGuid))
                    m_UserUniqueGuid = GenerateUniqueID();

                return m_UserUniqueGuid;
            }
            set { m_UserUniqueGuid = value; }
        }

        #endregion

        public static string GenerateUniqueID()
        {
            // The "D" format gives 32 hex digits in hyphenated groups.
            return Guid.NewGuid().ToString("D", CultureInfo.InvariantCulture);
        }


        string m_UserUniqueGuid;

        public string DateToReportUsage;

        public string UsageInformationEvents;

        public string UsageInformationProcesses;

        public bool SendAnonymousUsageData;

        /// <summary>
        /// Kept out of XML, so it is not restored on load.
        /// </summary>
        [XmlIgnore]
        public string ProcessUniqueGuid;

    }

}
