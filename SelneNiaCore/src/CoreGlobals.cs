using System;
using SelneNiaCore.DAL;

namespace SelneNiaCore
{
    /// <summary>
    /// Settings and shared objects of the core, set by the console (Connect, Cfg) or the service (registry).
    /// </summary>
    public static class CoreGlobals
    {
        private static string _repositoryInstance;
        private static SelneNiaConfiguration _configuration;
        private static int _managementServiceTcpPort = 5280;
        private static int _sqlCommandTimeout = 300;
        private static int _sqlCommandDeleteTimeout = 900;

        public static readonly JobManager CentralJobManager = new JobManager();
        public static readonly IdGenerator SdtiIdGenerator = new IdGenerator(GeneralDal.GetSdtiIdBlock);
        public static readonly IdGenerator AnalysisStateIdGenerator = new IdGenerator(GeneralDal.GetAnalysisStateIdBlock);

        /// <summary>The SQL Server instance that holds the repository database.</summary>
        public static string RepositoryInstance
        {
            get { return _repositoryInstance; }
            set { _repositoryInstance = value; }
        }

        /// <summary>The host whose licences count: the repository's instance.</summary>
        public static string RepositoryHost
        {
            get { return _repositoryInstance ?? ""; }
        }

        /// <summary>Windows-authenticated connection string of the repository; "" while no instance is set.</summary>
        public static string RepositoryConnectionString
        {
            get
            {
                return string.IsNullOrEmpty(_repositoryInstance)
                    ? ""
                    : SQLHelpers.CreateRepositoryConnectionString(_repositoryInstance, "SelneNiaRepository");
            }
        }

        public static SelneNiaConfiguration Configuration
        {
            get { return _configuration; }
            set { _configuration = value; }
        }

        /// <summary>Application name sent to SQL Server; it is quoted in connection strings, so it holds no quote.</summary>
        public static string SqlApplicationName
        {
            get { return "SelneNia"; }
        }

        public static int ManagementServiceTcpPort
        {
            get { return _managementServiceTcpPort; }
            set { _managementServiceTcpPort = value; }
        }

        public static int SqlCommandTimeout
        {
            get { return _sqlCommandTimeout; }
            set { _sqlCommandTimeout = value; }
        }

        public static int SqlCommandDeleteTimeout
        {
            get { return _sqlCommandDeleteTimeout; }
            set { _sqlCommandDeleteTimeout = value; }
        }

        public const int MaxJobThreads = 4;
    }
}
