/*
 * Sends report emails through SMTP settings read from SMTPConfig and keeps a stored list of
 * recipient addresses. SendEmail builds one message and client, then sends to each recipient in
 * turn, clearing the To list between sends so that every recipient gets a separate message. Each
 * send adds a status line to the returned text. Failures whose SMTP status counts as temporary go
 * to EmailQueue for a delayed resend, unless the caller asked for exceptions. GetEmailAddressList
 * reads every stored address, and SaveEmailAddress inserts, in one batched command, only the
 * addresses not already stored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using BBS.TracerX;
using SelneNiaCore.DAL;

namespace SelneNiaCore
{
    /// <summary>
    /// Helper class for emailing reports.
    /// </summary>
    public class EmailHelper
    {
        #region Private fields
        static Logger logX = Logger.GetLogger("SelneNiaCore.EmailHelper");
        #endregion

        #region Constructor
        private EmailHelper()
        {
        }
        #endregion

        #region SMTP File retry

        /// <summary>
        /// Returns true for these four status codes, which are treated as temporary and worth a
        /// later resend. Both the direct send here and EmailQueue use this test, and any other
        /// status means the email is dropped.
        /// </summary>
        public static bool IsRetryStatus(SmtpException ex)
        {
            switch (ex.StatusCode)
            {
                case SmtpStatusCode.ServiceNotAvailable:
                case SmtpStatusCode.GeneralFailure:
                case SmtpStatusCode.MailboxBusy:
                case SmtpStatusCode.InsufficientStorage:
                    return true;
            }
            return false;
        }

        #endregion

        #region SendEmail
        /// <summary>
        /// Send email to all of the specified recipients. The text for each recipient indicates whether
        /// the email was sent succesfully or not.
        /// </summary>
        /// <param name="recipients"></param>
        /// <param name="subject"></param>
        /// <param name="body"></param>
        /// <param name="throwException"></param>
        /// <returns>status info for all recipients</returns>
        public static string SendEmail(IEnumerable<string> recipients, string subject, string body, bool throwException)
        {
            // When recipients is null nothing is sent and the empty string is returned.
            StringBuilder statusBuilder = new StringBuilder(1024);
            if (recipients != null)
            {
                using (MailMessage message = new MailMessage())
                {
                    message.From = new MailAddress(SMTPConfig.SenderEmail, SMTPConfig.SenderName);

                    using (SmtpClient client = new SmtpClient())
                    {
                        client.Host = SMTPConfig.Server;
                        // A port of zero or less leaves the SmtpClient default port in place.
                        if (SMTPConfig.Port > 0)
                        {
                            client.Port = SMTPConfig.Port;
                        }
                        // The 30-second timeout and the credentials are set only when authentication
                        // is required; otherwise the client keeps its default timeout.
                        if (SMTPConfig.RequiresAuthentication == true)
                        {
                            client.Timeout = 30000;
                            client.Credentials = new NetworkCredential(SMTPConfig.UserName, SMTPConfig.Password);
                        }

                        message.Subject = subject;
                        // The body is converted once before the loop, so every recipient receives the
                        // same text.
                        if (SMTPConfig.HTMLFormat)
                        {
                            message.Body = ConvertBodyToHTML(body);
                            message.IsBodyHtml = true;
                        }
                        else
                        {
                            message.Body = body;
                        }

                        foreach (string to in recipients)
                        {
                            if( ! string.IsNullOrEmpty(to.Trim()) )
                            { 
                                try
                                {                            
                                    // Exceptions from here down land in the catch below, including
                                    // those rethrown by the inner SendEmail when throwException is
                                    // set. Such errors are therefore logged and written into the
                                    // status text rather than leaving this method.
                                    message.To.Add(new MailAddress(to));
                                    statusBuilder.Append(to);
                                    statusBuilder.Append(SendEmail(client, message, throwException) ? " (Success) " : " (Failed) ");
                                    statusBuilder.Append("\n");
                                    // Clearing To leaves exactly one address per send; QueuedEmail
                                    // relies on this because it keeps only To[0] as the recipient.
                                    message.To.Clear();
                                }
                                catch (Exception ex)
                                {
                                    logX.Error(string.Format("Send Email Exception {0} ", to), ex);
                                    // In this path the status text gets " (Failed): ", a newline and
                                    // the exception message.
                                    statusBuilder.Append(" (Failed): \n");
                                    statusBuilder.Append(ex.Message);
                                    message.To.Clear();
                                }
                            }
                        }
                    }
                }
            }

            return statusBuilder.ToString();
        }

        /// <summary>
        /// Splits the body on newlines and turns each line into HTML followed by a BR. When a line
        /// has a colon after its first character, the text up to and including that colon is bold
        /// and the rest goes in CODE. For example, "Server: SQL1" becomes
        /// "&lt;B&gt;Server:&lt;/B&gt;&lt;CODE&gt; SQL1&lt;/CODE&gt;&lt;BR&gt;".
        /// </summary>
        private static string ConvertBodyToHTML(string body)
        {
            StringBuilder sb = new StringBuilder(1024);
            string[] lines = body.Split("\n".ToCharArray());
            sb.AppendLine("<HTML><head><style type='text/css'> body { font-family:'Calibri','sans-serif'; font-size: 16px; } code { font-family:'Calibri','sans-serif'; font-size: 16px; } </style></head><BODY>");
            int colon;
            foreach (string curLine in lines)
            {

                colon = curLine.IndexOf(":");
                // A colon at index 0, or no colon (-1), gives a plain CODE line.
                if (colon > 0)
                {
                    // Moves past the colon so that the colon stays in the bold part.
                    colon++;
                    sb.Append("<B>" + curLine.Substring(0, colon) + "</B><CODE>" + curLine.Substring(colon) + "</CODE>");
                }
                else
                {
                    sb.Append("<CODE>" + curLine + "</CODE>");
                }
                sb.Append("<BR>");
            }
            sb.AppendLine("</BODY></HTML>");
            return sb.ToString();
        }

        #endregion

        #region SendEmail
        /// <summary>
        /// Send the email message to a single recipient.
        /// </summary>
        /// <param name="client"></param>
        /// <param name="message"></param>
        /// <param name="throwException"></param>
        /// <returns>true if successful, otherwise false</returns>
        private static bool SendEmail(SmtpClient client, MailMessage message, bool throwException)
        {
            // Returns true only when Send completes. With throwException set, every failure is
            // rethrown. Otherwise the failure is logged and false is returned.
            // SmtpFailedRecipientsException derives from SmtpException, so it must be caught first
            // to reach its own handler.
            try
            {
                client.Send(message);
                return true;
            }
            catch (SmtpFailedRecipientsException ex)
            {
                if (throwException)
                {
                    throw;
                }
                logX.Error(string.Format("SmtpFailedRecipientsException - send failed (statuscode={0})\n", ex.StatusCode), ex);
                // Logs each failed recipient's message at debug level after the summary error.
                foreach (SmtpFailedRecipientException e in ex.InnerExceptions)
                {
                    logX.Debug(e.Message);
                }
                if (IsRetryStatus(ex))
                {
                    // QueuedEmail captures subject, body, format and the first To address now,
                    // before the caller clears To.
                    SelneNiaCore.Email.EmailQueue.Add(new SelneNiaCore.Email.QueuedEmail(message));
                }
            }
            catch (SmtpException ex)
            {
                if (throwException)
                {
                    throw;
                }
                logX.Error(string.Format("SmtpException - send failed (statuscode={0})\n", ex.StatusCode), ex);
                if (IsRetryStatus(ex))
                {
                    SelneNiaCore.Email.EmailQueue.Add(new SelneNiaCore.Email.QueuedEmail(message));
                }
            }
            catch (Exception ex)
            {
                if (throwException)
                {
                    throw;
                }
                logX.Error("Smtp notification - send failed", ex);
            }
            return false;
        }

        #endregion

        #region SaveEmailAddress
        internal static void SaveEmailAddress(SqlConnection connection, string emailAddresses)
        {
            try
            {
                List<string> addressList = GetEmailAddressList(connection, true);
                StringBuilder insertBuilder = new StringBuilder(1024);
                List<string> newAddresses = new List<string>();

                if (string.IsNullOrEmpty(emailAddresses))
                    return;

                insertBuilder.Length = 0;
                foreach (string address in emailAddresses.Split(new char[] { ',', ';' }))
                {
                    string emailEntry = address.Trim();
                    if (!string.IsNullOrEmpty(emailEntry) && -1 == addressList.FindIndex(delegate(string s) { return 0 == string.Compare(s, emailEntry, true); }))
                    {
                        // If the email is not yet saved, append it to the insert list
                        addressList.Add(emailEntry);
                        // The parameter number is the count before the Add, so the first new
                        // address gets @EmailAddress0, the second @EmailAddress1, and so on.
                        insertBuilder.AppendLine(string.Format(INSERT_EmailAddresses, newAddresses.Count));
                        newAddresses.Add(emailEntry);
                    }
                }

                // When every address is already stored, no command is run.
                if (insertBuilder.Length > 0)
                {
                    // insert all email addresses that are not already in the list
                    using (SqlCommand command = new SqlCommand(insertBuilder.ToString(), connection))
                    {
                        command.CommandType = CommandType.Text;
                        command.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                        // Adds one parameter per statement line, named with the same index used in
                        // the INSERT text.
                        for (int i = 0; i < newAddresses.Count; i++)
                        {
                            command.Parameters.AddWithValue("@EmailAddress" + i, newAddresses[i]);
                        }
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.Log("SaveEmailAddress", ex);
            }
        }
        #endregion

        #region GetEmailAddressList
        /// <summary>
        /// Reads column ordinal 1 of each row, so it depends on the table's column order because
        /// the query selects every column. An error is logged and the addresses read so far are
        /// returned, possibly none.
        /// </summary>
        public static List<string> GetEmailAddressList(SqlConnection connection)
        {
            return GetEmailAddressList(connection, false);
        }

        private static List<string> GetEmailAddressList(SqlConnection connection, bool throwOnError)
        {
            List<string> addressList = new List<string>();
            try
            {
                using (SqlCommand command = new SqlCommand(SELECT_EmailAddresses, connection))
                {
                    command.CommandType = CommandType.Text;
                    command.CommandTimeout = CoreGlobals.SqlCommandTimeout;
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            addressList.Add(SQLHelpers.GetString(reader, 1));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logX.Error("GetEmailAddressList Exception ", ex);
                if (throwOnError)
                {
                    throw;
                }
            }
            return addressList;
        }

        #endregion

        #region Sql statments
        private const string SELECT_EmailAddresses = @"SELECT * FROM [EmailAddresses]";

        /// <summary>
        /// {0} is replaced with the address's index so that each statement in the batch has its own
        /// parameter.
        /// </summary>
        private const string INSERT_EmailAddresses = @"INSERT INTO [EmailAddresses]([EmailAddress]) VALUES(@EmailAddress{0})";
        #endregion
    }
}
