/*
 * Integration tests that drive the management service and a scheduled policy run against a live
 * SQL Server repository. One test launches the service host as a child process and polls its
 * remoting interface until it answers. It then checks the host name the service wrote to the
 * configuration. Two tests check the licence check and the sysadmin privilege check; the privilege
 * test removes the current login's role and then restores it. The last test builds a policy over a
 * freshly fragmented table, runs its analysis and rebuild jobs directly, and confirms that the
 * completion alert reached a local SMTP process listening on a free port.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Data.SqlClient;
using SelneNia.Core;
using SelneNiaCore;
using SelneNiaCore.Alerting;
using SelneNiaCore.Chronos;
using SelneNiaCore.DAL;
using SelneNiaCore.Service;
using Xunit;

namespace SelneNia.Tests
{
    /// <summary>The management service and a scheduled policy run.</summary>
    public class ServiceTests
    {
        /// <summary>
        /// Directory of the test assembly, from which the service build output is located.
        /// </summary>
        private static readonly string Bin = Path.GetDirectoryName(typeof(ServiceTests).Assembly.Location);

        public ServiceTests()
        {
            // xUnit creates a new instance for each fact, so this guard runs before every test and
            // fails it when no repository connection string is configured.
            Assert.NotEqual("", Repo.Cs);
        }

        /// <summary>
        /// The shell is disabled because output and error can only be redirected without it;
        /// callers read those streams for failure messages and received mail.
        /// </summary>
        private static Process Start(string file, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            return Process.Start(info);
        }

        private static void Stop(Process process)
        {
            // The process can exit between the check and Kill, which then throws
            // InvalidOperationException; that case is ignored before waiting up to ten seconds.
            try { if (!process.HasExited) process.Kill(); } catch (InvalidOperationException) { }
            process.WaitForExit(10000);
        }

        [Fact]
        public void ServiceStartsAgainstTheRepositoryClaimsTheHostAndAnswersPing()
        {
            // Climbs four levels from the test output directory to the service project's build
            // output.
            string serviceDir = Path.GetFullPath(Path.Combine(Bin, "../../../../SelneNiaCore/service/bin/Debug/net48"));
            // Gives this run its own lock file, which is deleted in the finally block.
            string lockFile = Path.Combine(Path.GetTempPath(), Repo.Unique("svc") + ".lock");
            Process service = Start("mono-service", "--debug -d:" + serviceDir + " -l:" + lockFile + " SelneNiaService.exe");
            try
            {
                ServiceEngineRemoteControl remote = null;
                // Polls up to 60 times at 500 ms, about 30 seconds, and stops early once the host
                // process has exited.
                for (int i = 0; i < 60 && remote == null && !service.HasExited; i++)
                {
                    Thread.Sleep(500);
                    remote = Remoting.GetRemoteServiceInterface();
                }
                // If the host died, its standard error becomes the failure message.
                Assert.True(remote != null, service.HasExited ? service.StandardError.ReadToEnd() : "no answer");
                // Ping returns the service's clock, which must be within a minute of the test's.
                Assert.True(Math.Abs((remote.Ping() - DateTime.Now).TotalMinutes) < 1);
                // The service records the upper-cased machine name as the server in the repository
                // configuration.
                Assert.Equal(Dns.GetHostName().ToUpper(), GeneralDal.SelectConfiguration(Repo.Cs).Server);
            }
            finally
            {
                Stop(service);
                File.Delete(lockFile);
            }
        }

        [Fact]
        public void LicenceCheckRefusesWithoutAValidKey()
        {
            Assert.False(ServiceEngine.CheckLicense(false));
        }

        [Fact]
        public void PrivilegeCheckRefusesALoginThatIsNotSysadmin()
        {
            // Precondition: the test's own login starts as sysadmin.
            Assert.True(Sql.Validation.CheckSQLPrivileges());
            // Bracket-quotes the login and doubles any closing bracket, so a]b becomes [a]]b].
            string login = "[" + ((string)Repo.Scalar("master", "SELECT SUSER_SNAME()")).Replace("]", "]]") + "]";
            // A separate sa connection changes the role, because the test login cannot restore its
            // own membership once removed.
            using (SqlConnection sa = new SqlConnection("Data Source=" + Repo.Instance + ";User ID=sa;Password=Sa#12345;Initial Catalog=master"))
            {
                sa.Open();
                new SqlCommand("ALTER SERVER ROLE sysadmin DROP MEMBER " + login, sa).ExecuteNonQuery();
                try
                {
                    Assert.False(Sql.Validation.CheckSQLPrivileges());
                }
                finally
                {
                    // Runs in finally so the following tests keep sysadmin even if the assertion
                    // fails.
                    new SqlCommand("ALTER SERVER ROLE sysadmin ADD MEMBER " + login, sa).ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Binding to port 0 makes the OS choose an unused port, which is released so the SMTP
        /// process can take it.
        /// </summary>
        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Ids of every batch run through RunAll, deleted when the policy test ends.
        /// </summary>
        private readonly List<int> _batches = new List<int>();

        /// <summary>
        /// Records the jobs on the policy, runs each one synchronously and checks that its result
        /// succeeded as a scheduled batch of this policy; returns the last job's result, or null
        /// for an empty list.
        /// </summary>
        private BatchLogRecord RunAll(Policy policy, List<ScheduledBatchJob> jobs)
        {
            BatchLogRecord last = null;
            policy.JobsProcessed.AddRange(jobs);
            foreach (ScheduledBatchJob job in jobs)
            {
                job.RunActions();   // as the job manager's thread runs it, without the engine's completion handler
                last = job.Results;
                SDTICache.Flush();
                _batches.Add(last.Id);
                Assert.True(last.Success, last.Details);
                Assert.True(last.IsScheduled);
                Assert.Equal(policy.idPolicy, last.idPolicy);
            }
            return last;
        }

        [Fact]
        public void PolicyRunAnalyzesDefragmentsAndMailsItsAlert()
        {
            int port = FreePort();
            // -u keeps stdout unbuffered so the received message is captured, and -l binds the
            // chosen port on loopback.
            Process smtp = Start("/usr/bin/python3", "-u -m aiosmtpd -n -l 127.0.0.1:" + port);
            try
            {
                SMTPConfig.Server = "127.0.0.1";
                SMTPConfig.Port = port;
                SMTPConfig.SenderEmail = "selnenia@example.com";
                SMTPConfig.SenderName = "SelneNia";
                SMTPConfig.RequiresAuthentication = false;
                // Persists the settings so that the alerting code sends mail to the local server.
                SMTPConfig.Save();

                Table table = Repo.CreateFragmentedTable(Repo.Unique("pol"), Repo.Unique("orders"));
                Policy policy = new Policy();
                policy.Name = Repo.Unique("nightly");
                policy.IsEnabled = true;
                policy.IsScheduled = true;
                policy.ScheduleType = ScheduleType.Interval;
                policy.IntervalMinutes = 60;
                policy.AnalyzeType = AnalyzeType.Fast;
                policy.AnalyzeFrequencyType = AnalyzeFrequencyType.Minutes;
                policy.AnalyzeFrequencyEvery = 0;
                policy.IsFragmentation = true;
                policy.FragmentationThreshold = 10;
                policy.ResponseType = ResponseType.Rebuild;
                policy.SendEmailAlerts = true;
                policy.AlertEmailAddresses = "dba@example.com";
                // The policy targets only the newly created table.
                policy.PolicyRules = new List<PolicyToSDTIRecord> { new PolicyToSDTIRecord { idTargetItem = table.Id } };
                policy.Alerts = new PolicyToAlertRecords();
                // Keeps only the policy-completed alert and turns on email delivery for it.
                foreach (PolicyToAlertRecord alert in Alert.GetAlertList(policy))
                {
                    if (alert.idAlert != AlertId.PolicyCompleted) continue;
                    alert.Email = true;
                    policy.Alerts.Add(alert);
                }
                CentralDal.InsertPolicy(policy);
                // Reloads the policy as it is stored, from the enabled policies the engine would
                // read.
                policy = CentralDal.GetEnabledPolicies(Repo.Cs).Find(p => p.idPolicy == policy.idPolicy);
                policy.JobProcessReset();

                // the steps of ChronosEngine's run of a due policy: stale-index analysis, then the response, then the outcome
                List<ScheduledBatchJob> analyze, respond;
                using (SqlConnection conn = new SqlConnection(Repo.Cs))
                {
                    conn.Open();
                    analyze = ScheduledBatchJob.BuildAnalyzeJobs(policy, conn);
                }
                // Expects exactly one analysis job, made of two actions.
                Assert.Equal(2, Assert.Single(analyze).Actions.Count);
                RunAll(policy, analyze);
                Index clustered = Repo.GetIndex(table, true);
                // Confirms the clustered index is above the 10 percent threshold, so a rebuild is
                // the expected response.
                Assert.True(clustered.AvgFragPercent > 10);

                using (SqlConnection conn = new SqlConnection(Repo.Cs))
                {
                    conn.Open();
                    respond = ScheduledBatchJob.BuildPolicyJobs(policy, conn);
                }
                Assert.Equal(ActionType.Rebuild, Assert.Single(respond).ActionType);
                RunAll(policy, respond);
                // The rebuild must lower fragmentation below the value measured after analysis.
                Assert.True(Repo.GetIndex(table, true).AvgFragPercent < clustered.AvgFragPercent);

                // The alert-history check below relies on this call having raised the completion
                // alert.
                PolicyDal.UpdateSucess(policy);

                using (SqlConnection conn = new SqlConnection(Repo.Cs))
                {
                    conn.Open();
                    AlertHistoryRecord completed = AlertHistoryDal.SelectAlertHistory(conn, -1, null, null)
                        .Find(a => a.ID == AlertId.PolicyCompleted && a.PolicyName == policy.Name);
                    Assert.NotNull(completed);
                    // The details list each recipient with its delivery outcome.
                    Assert.Contains("dba@example.com (Success)", completed.Details);
                }
                Assert.Contains(CentralDal.GetRecentBatchActivity(-1, -1, 1, policy.idPolicy, Repo.Cs), j => j.ActionType == ActionType.Rebuild);
            }
            finally
            {
                Stop(smtp);
                // the console's activity tests count on manual batches only
                foreach (int id in _batches) BatchLogDal.DeleteBatchAndActivityLog(id, Repo.Cs);
            }
            // Read after Stop, so the output holds everything the SMTP process printed, including
            // the received message.
            string received = smtp.StandardOutput.ReadToEnd();
            Assert.Contains("SelneNia Alert: Policy completed", received);
            Assert.Contains("dba@example.com", received);
        }
    }
}
