/*
 * Holds emails that failed with a temporary SMTP status and resends them later from a timer
 * thread. A static queue and a one-shot timer are shared under a single lock. Add enqueues and
 * arms the timer for 30 seconds. The callback sends every due email at the head of the queue,
 * re-arms for 30 seconds when the head is not yet due, and disables itself when the queue is
 * empty. QueuedEmail stores only subject, body, format and one recipient, so it can rebuild the
 * message at send time.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.Threading;
using BBS.TracerX;

namespace SelneNiaCore.Email
{
    #region Email Queue
    /// <summary>
    /// Defines the instance and any queued information required by SendEmail 
    /// </summary>
    internal class EmailQueue
    {
        #region Private fields
        static Logger logX           = Logger.GetLogger("SelneNiaCore.EmailQueue");
        static Queue<QueuedEmail> _emailQueue = new Queue<QueuedEmail>();
        static object _lock          = new object();
        /// <summary>
        /// Created with no due time, so it does not fire until Add calls Change.
        /// </summary>
        static Timer _timer          = new System.Threading.Timer(Emailtimer);
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        private EmailQueue()
        {
        }
        #endregion

        #region Timer
        /// <summary>
        /// Loops until the queue is empty or its head is not yet due, and only the head is tested
        /// each time. The whole check, dequeue and send run under the lock, so Add calls from other
        /// threads wait while an SMTP send is in progress.
        /// </summary>
        static void Emailtimer(object o)
        {
            using (logX.DebugCall())
            {
                while (true)
                {
                    lock (_lock)
                    {
                        if (_emailQueue.Count == 0)
                        {
                            // Infinite due time and period turn the timer off until the next Add.
                            _timer.Change(Timeout.Infinite, Timeout.Infinite);
                            break;
                        }
                        else if (!_emailQueue.Peek().IsTimeToSend())
                        {
                            // One-shot re-arm: the head is checked again 30 seconds from now.
                            _timer.Change((long)TimeSpan.FromSeconds(30).TotalMilliseconds, Timeout.Infinite);
                            break;
                        }

                        Send(_emailQueue.Dequeue());
                    }
                }
            }
        }
        #endregion

        #region Add
        /// <summary>
        /// Builds a fresh message and client using the same SMTPConfig settings as EmailHelper. A
        /// null email is ignored. A failure with a temporary status hands the email to Retry, and
        /// any other failure is only logged.
        /// </summary>
        static void Send(QueuedEmail email)
        {
            if (email == null)
                return;

            using (MailMessage mail = email.CreateMessage())
            using (SmtpClient client = new SmtpClient())
            {
                client.Host = SMTPConfig.Server;
                if (SMTPConfig.Port > 0)
                {
                    client.Port = SMTPConfig.Port;
                }
                if (SMTPConfig.RequiresAuthentication == true)
                {
                    client.Timeout = 30000;
                    client.Credentials = new NetworkCredential(SMTPConfig.UserName, SMTPConfig.Password);
                }
                try
                {
                    client.Send(mail);
                }
                catch (SmtpException ex)
                {
                    logX.Error(string.Format("EmailQueue SmtpException - send failed (statuscode={0})\n", ex.StatusCode), ex);
                    if (EmailHelper.IsRetryStatus(ex))
                    {
                        email.Retry();
                    }
                }
                catch (Exception ex)
                {
                    logX.Error("EmailQueue Smtp notification - send failed", ex);
                }
            }
        }

        public static void Add(QueuedEmail email)
        {
            using (logX.DebugCall())
            {
                lock (_lock)
                {
                    _emailQueue.Enqueue(email);
                    // Every Add restarts the 30-second countdown, which pushes back the next
                    // drain.
                    _timer.Change((long)TimeSpan.FromSeconds(30).TotalMilliseconds, Timeout.Infinite);
                }
            }
        }
        #endregion
    }

    internal class QueuedEmail
    {
        #region Private fields
        private DateTime _timeToSend;
        private string _subject;
        private string _body;
        private bool _isBodyHtml;
        private string _recipient;
        private int _retryCount;
        /// <summary>
        /// Upper bound for _retryCount, checked in Retry.
        /// </summary>
        private static int RETRY_SEND_MAX = 1;
        #endregion

        #region Constructors
        private QueuedEmail()
        {
        }
        /// <summary>
        /// The resend becomes due 30 seconds after this email is created, measured in UTC. Only the
        /// first To address is kept.
        /// </summary>
        public QueuedEmail(MailMessage message)
        {
            _retryCount = 1;
            _timeToSend = DateTime.UtcNow + TimeSpan.FromSeconds(30);
            _subject = message.Subject;
            _body = message.Body;
            _isBodyHtml = message.IsBodyHtml;
            if (message.To.Count > 0)
            {
                _recipient = message.To[0].Address;
            }
        }
        #endregion
        internal void Retry()
        {
            // With the counter starting at 1 and RETRY_SEND_MAX at 1, the first call raises it to
            // 2, and 2 <= 1 is false. The email is therefore not queued again, so a queued email
            // gets one resend attempt.
            if (++_retryCount <= RETRY_SEND_MAX)
            {
                EmailQueue.Add(this);
            }
        }
        internal MailMessage CreateMessage()
        {
            // The sender is read from SMTPConfig when the message is built, so current settings
            // are used.
            return new MailMessage()
            {
                From = new MailAddress(SMTPConfig.SenderEmail, SMTPConfig.SenderName),
                Subject = _subject,
                Body = _body,
                IsBodyHtml = _isBodyHtml,
                To = { new MailAddress(_recipient) }
            };
        }

        internal bool IsTimeToSend()
        {
            return _timeToSend <= DateTime.UtcNow;
        }
    }
    #endregion
}
