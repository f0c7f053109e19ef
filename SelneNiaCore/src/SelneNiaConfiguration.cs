/*
 * Holds the repository's configuration settings as plain settable properties, with no validation.
 * ServiceEngine loads it at startup and compares Server with the upper-cased host name to decide
 * which machine may run the service. It uses only the time-of-day part of AutoDiscover to schedule
 * the daily discovery.
 */
namespace SelneNiaCore
{
    public class SelneNiaConfiguration
    {
        private System.DateTime _lastModified;
        private int _serverPort;
        /// <summary>
        /// A value of "." means no host has claimed the service yet; ServiceEngine.Start then
        /// writes its own upper-cased host name here in the repository.
        /// </summary>
        private string _server;
        private int _schemaVersion;
        private string _licenseKey;
        private int _sdtiWatermark;
        private int _analysisStateWatermark;
        /// <summary>
        /// Only TimeOfDay is read, and it is treated as a UTC time of day; the date part is
        /// ignored.
        /// </summary>
        private System.DateTime _autoDiscover;

        public System.DateTime LastModified
        {
            get { return _lastModified; }
            set { _lastModified = value; }
        }

        public int ServerPort
        {
            get { return _serverPort; }
            set { _serverPort = value; }
        }

        public string Server
        {
            get { return _server; }
            set { _server = value; }
        }

        public int SchemaVersion
        {
            get { return _schemaVersion; }
            set { _schemaVersion = value; }
        }

        public string LicenseKey
        {
            get { return _licenseKey; }
            set { _licenseKey = value; }
        }

        public int SDTIWatermark
        {
            get { return _sdtiWatermark; }
            set { _sdtiWatermark = value; }
        }

        public int AnalysisStateWatermark
        {
            get { return _analysisStateWatermark; }
            set { _analysisStateWatermark = value; }
        }

        public System.DateTime AutoDiscover
        {
            get { return _autoDiscover; }
            set { _autoDiscover = value; }
        }
    }
}
