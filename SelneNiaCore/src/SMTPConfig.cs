using System;
using System.Data;
using System.Data.SqlClient;
using BBS.TracerX;
using SelneNiaCore.DAL;

namespace SelneNiaCore
{
    /// <summary>
    /// The SMTP settings used to send alert e-mail, kept in one row of the repository (table SMTPSettings).
    /// They are read on first use and again by ReLoad (the service calls it when the console reports an
    /// e-mail change); Save stores the current values. The password is stored through EncryptionHelper.
    /// </summary>
    public static class SMTPConfig
    {
        private static readonly Logger logX = Logger.GetLogger("SelneNiaCore.SMTPConfig");

        private const string GET_SMTPSettings = "p_GetSMTPSettings";
        private const string UPDATE_SMTPSettings = "p_UpdateSMTPSettings";

        private static readonly object _lock = new object();
        private static bool _loaded;

        private static string _senderEmail = "";
        private static string _senderName = "";
        private static string _server = "";
        private static int _port;
        private static bool _requiresAuthentication;
        private static string _userName = "";
        private static string _password = "";
        private static bool _htmlFormat;
        private static string _defaultEmail = "";

        #region Properties

        public static string SenderEmail
        {
            get { EnsureLoaded(); return _senderEmail; }
            set { EnsureLoaded(); _senderEmail = value ?? ""; }
        }

        public static string SenderName
        {
            get { EnsureLoaded(); return _senderName; }
            set { EnsureLoaded(); _senderName = value ?? ""; }
        }

        /// <summary>The SMTP server's host name; "" = not configured.</summary>
        public static string Server
        {
            get { EnsureLoaded(); return _server; }
            set { EnsureLoaded(); _server = value ?? ""; }
        }

        /// <summary>The SMTP port; 0 or less = the SmtpClient default.</summary>
        public static int Port
        {
            get { EnsureLoaded(); return _port; }
            set { EnsureLoaded(); _port = value; }
        }

        public static bool RequiresAuthentication
        {
            get { EnsureLoaded(); return _requiresAuthentication; }
            set { EnsureLoaded(); _requiresAuthentication = value; }
        }

        public static string UserName
        {
            get { EnsureLoaded(); return _userName; }
            set { EnsureLoaded(); _userName = value ?? ""; }
        }

        /// <summary>The SMTP password in plain text (stored encrypted).</summary>
        public static string Password
        {
            get { EnsureLoaded(); return _password; }
            set { EnsureLoaded(); _password = value ?? ""; }
        }

        public static bool HTMLFormat
        {
            get { EnsureLoaded(); return _htmlFormat; }
            set { EnsureLoaded(); _htmlFormat = value; }
        }

        /// <summary>The default recipient of alert e-mail; "" = none.</summary>
        public static string DefaultEmail
        {
            get { EnsureLoaded(); return _defaultEmail; }
            set { EnsureLoaded(); _defaultEmail = value ?? ""; }
        }

        #endregion

        #region Load and save

        /// <summary>
        /// Reads the settings from the repository again. Throws when the repository can not be read.
        /// </summary>
        public static void ReLoad()
        {
            lock (_lock)
            {
                using (SqlConnection connection = new SqlConnection(CoreGlobals.RepositoryConnectionString))
                {
                    connection.Open();
                    using (SqlCommand cmd = new SqlCommand(GET_SMTPSettings, connection))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                int j = 0;
                                _senderEmail = SQLHelpers.GetString(reader, j++);
                                _senderName = SQLHelpers.GetString(reader, j++);
                                _server = SQLHelpers.GetString(reader, j++);
                                _port = SQLHelpers.GetInt32(reader, j++);
                                _requiresAuthentication = SQLHelpers.ByteToBool(reader, j++);
                                _userName = SQLHelpers.GetString(reader, j++);
                                _password = EncryptionHelper.QuickDecrypt(SQLHelpers.GetString(reader, j++));
                                _htmlFormat = SQLHelpers.ByteToBool(reader, j++);
                                _defaultEmail = SQLHelpers.GetString(reader, j++);
                            }
                        }
                    }
                }
                _loaded = true;
            }
        }

        /// <summary>
        /// Stores the current settings in the repository. Throws when the repository can not be written.
        /// </summary>
        public static void Save()
        {
            lock (_lock)
            {
                using (SqlConnection connection = new SqlConnection(CoreGlobals.RepositoryConnectionString))
                {
                    connection.Open();
                    using (SqlCommand cmd = new SqlCommand(UPDATE_SMTPSettings, connection))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                        cmd.Parameters.Add("@SenderEmail", SqlDbType.NVarChar, 256).Value = _senderEmail;
                        cmd.Parameters.Add("@SenderName", SqlDbType.NVarChar, 256).Value = _senderName;
                        cmd.Parameters.Add("@Server", SqlDbType.NVarChar, 256).Value = _server;
                        cmd.Parameters.Add("@Port", SqlDbType.Int).Value = _port;
                        cmd.Parameters.Add("@RequiresAuthentication", SqlDbType.TinyInt).Value = _requiresAuthentication ? 1 : 0;
                        cmd.Parameters.Add("@UserName", SqlDbType.NVarChar, 256).Value = _userName;
                        cmd.Parameters.Add("@Password", SqlDbType.NVarChar, 1024).Value = EncryptionHelper.QuickEncrypt(_password);
                        cmd.Parameters.Add("@HTMLFormat", SqlDbType.TinyInt).Value = _htmlFormat ? 1 : 0;
                        cmd.Parameters.Add("@DefaultEmail", SqlDbType.NVarChar, 256).Value = _defaultEmail;
                        cmd.ExecuteNonQuery();
                    }
                }
                _loaded = true;
            }
        }

        /// <summary>
        /// Reads the settings once, on first use; a failure is logged and leaves the empty settings in place
        /// (tried again on the next use).
        /// </summary>
        private static void EnsureLoaded()
        {
            if (_loaded)
            {
                return;
            }
            if (string.IsNullOrEmpty(CoreGlobals.RepositoryConnectionString))
            {
                return;
            }
            try
            {
                ReLoad();
            }
            catch (Exception ex)
            {
                logX.Error("Unable to read the SMTP settings from the repository", ex);
            }
        }

        #endregion
    }
}
