/*
 * Serializable holder of three strings: a version, a download URL and a setup filename.
 */
using System;
namespace ZaldeZo
{
    [Serializable]
    public class UpdateDetails {
        public string LatestVersion;
        public string DownloadUrl;
        public string SetupFilename;
    }
}
