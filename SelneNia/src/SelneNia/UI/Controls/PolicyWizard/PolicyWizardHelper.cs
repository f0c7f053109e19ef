/*
 * Turns a Policy into two readable summaries for the policy wizard. BuildSummary passes labelled
 * sections and property/value rows to a WizardSummaryBuilder and returns its HTML document text.
 * BuildTextSummary joins a shorter plain-text version with CRLF line breaks. Both map the policy's
 * enum settings to fixed phrases through switch statements; an enum value with no case leaves its
 * phrase empty, or "Unknown" for the schedule. Only the HTML form shows server scope, resource
 * checks, cancel delay, alerts and general status, and the server scope comes from
 * GetServerIncludeScope, which resolves each policy rule to a server through SDTICache.
 */
using System;
using System.Collections.Generic;
using System.Text;

using SelneNiaCore;
using SelneNiaCore.DAL;
using SelneNiaCore.Alerting;

namespace SelneNia.UI.Controls.PolicyWizard
{
	/// <summary>
	/// Has only static members and keeps no state between calls besides the logger, so the builders
	/// can be called in any order and repeatedly for the same policy.
	/// </summary>
	class PolicyWizardHelper
	{
		#region private members and methods

		/// <summary>
		/// Shared by all three methods to record the message, stack trace and source of a failure
		/// before it is rethrown or, in GetServerIncludeScope, swallowed.
		/// </summary>
		static BBS.TracerX.Logger _logX = BBS.TracerX.Logger.GetLogger("SelneNia.UI.Controls.PolicyWizard");

		#endregion

		#region public methods

		/// <summary>
		/// Build the html summary text from the Policy object
		/// </summary>
		/// <param name="policy"></param>
		/// <returns></returns>
		public static string BuildSummary(Policy policy)
		{
			// ws collects the sections and rows that become the returned HTML; sb is one scratch
			// buffer reused for the multi-line values below, cleared with Remove before each use
			// so text from one row does not carry into the next.
			WizardSummaryBuilder ws = new WizardSummaryBuilder();
			StringBuilder sb = new StringBuilder(1024);

			// Any exception from reading the policy or adding rows is logged and rethrown, so the
			// caller gets no partial HTML.
			try
			{
				#region Targets

				ws.AddSectionHeader("Targets");

				string scope = "";
				// An IndexType without a case leaves scope empty, so the row value then starts
				// with "; Server scope:".
				switch (policy.IndexType)
				{
					case SelneNiaCore.DAL.IndexType.All:
						scope = "All indexes";
						break;
					case SelneNiaCore.DAL.IndexType.Clustered:
						scope = "Clustered indexes";
						break;
					case SelneNiaCore.DAL.IndexType.Nonclustered:
						scope = "Nonclustered indexes";
						break;
				}

				// Empty when PolicyRules is null or when resolving a rule threw.
				string serverScope = GetServerIncludeScope(policy);

				ws.AddPropertyAndValue("Targets rule:", scope + "; Server scope: " + serverScope);

				#endregion

				#region Thresholds

				ws.AddSectionHeader("Thresholds");

				string analyzeType = "";
				switch (policy.AnalyzeFrequencyType)
				{
					case SelneNiaCore.DAL.AnalyzeFrequencyType.Always:
						analyzeType = "Always";
						break;
					case SelneNiaCore.DAL.AnalyzeFrequencyType.Minutes:
						analyzeType = "minutes";
						break;
					case SelneNiaCore.DAL.AnalyzeFrequencyType.Hours:
						analyzeType = "hours";
						break;
					case SelneNiaCore.DAL.AnalyzeFrequencyType.Days:
						analyzeType = "days";
						break;
				}

				string analyzeProp;
				// The Always case shows no count; the other kinds read, for example with
				// AnalyzeFrequencyEvery 6 and Hours, "Analysis renewal every - 6 hours".
				if (policy.AnalyzeFrequencyType == SelneNiaCore.DAL.AnalyzeFrequencyType.Always)
				{
					analyzeProp = string.Format("Analysis renewal - {0}", analyzeType);
				}
				else
				{
					analyzeProp = string.Format("Analysis renewal every - {0} {1}", policy.AnalyzeFrequencyEvery, analyzeType);
				}

				string threshHolds = "";
				string fragThreshold = "";
				if (policy.IsFragmentation)
				{
					fragThreshold = string.Format("Fragmentation > {0}%", policy.FragmentationThreshold);
					threshHolds = fragThreshold;
				}
				string scanThreshold = "";
				if (policy.IsScanDensity)
				{
					scanThreshold = string.Format("Scan Density < {0}%", policy.ScanDensityThreshold);
				}

				// Joins the two enabled tests with "or": fragmentation 30 and scan density 80 give
				// "Fragmentation > 30% or Scan Density < 80%". With only scan density set,
				// threshHolds is still empty, so appending leaves just that test; with neither
				// flag set the row ends in "Optimize if " with nothing after it.
				if (policy.IsFragmentation && policy.IsScanDensity)
				{
					threshHolds += " or " + scanThreshold;
				}
				else if (policy.IsScanDensity && !policy.IsFragmentation)
				{
					threshHolds += scanThreshold;
				}

				ws.AddPropertyAndValue("Thresholds rule:", analyzeProp + "; Optimize if " + threshHolds);

				#endregion

				#region Filters

				ws.AddSectionHeader("Filters");

				string indexFilter = "";
				string minPageCount = string.Format("{0}", policy.MinPageCount);
				string maxPageCount = string.Format("{0}", policy.MaxPageCount);

				// Each of the four flag combinations maps to one phrase. Both counts are formatted
				// up front but each is shown only when its flag is set; for example both set with
				// 100 and 5000 give "Page count minimum = 100 and maximum = 5000".
				if (policy.IsMinPageCount && !policy.IsMaxPageCount)
				{
					indexFilter = "Page count minimum = " + minPageCount;
				}
				else if (!policy.IsMinPageCount && policy.IsMaxPageCount)
				{
					indexFilter = "Page count maximum = " + maxPageCount;
				}
				else if (policy.IsMinPageCount && policy.IsMaxPageCount)
				{
					indexFilter = "Page count minimum = " + minPageCount + " and maximum = " + maxPageCount;
				}
				else
				{
					indexFilter = "Page count excluded";
				}

				string optMethod = "";
				// TopX shows OptimizeTopX as a count and TopPercent shows
				// OptimizeTopPercent with a percent sign; whichever field does not match the scope
				// is ignored.
				switch (policy.OptimizeScope)
				{
					case SelneNiaCore.DAL.OptimizeScope.All:
						optMethod = "All qualified indexes";
						break;
					case SelneNiaCore.DAL.OptimizeScope.TopX:
						optMethod = string.Format("Top {0} of the qualified indexes", policy.OptimizeTopX);
						break;
					case SelneNiaCore.DAL.OptimizeScope.TopPercent:
						optMethod = string.Format("Top {0}% of the qualified indexes", policy.OptimizeTopPercent);
						break;

				}

				string indexPriority = "";
				switch (policy.IndexPriorityType)
				{
					case SelneNiaCore.DAL.IndexPriorityType.FragmentedDescendingOrder:
						indexPriority = "Order by Fragmented (Descending)";
						break;
					case SelneNiaCore.DAL.IndexPriorityType.ScanDensityAscendingOrder:
						indexPriority = "Order by Scan Density (Ascending)";
						break;
					case SelneNiaCore.DAL.IndexPriorityType.PageCountDescendingOrder:
						indexPriority = "Order by Page Count (Descending)";
						break;
				}

				ws.AddPropertyAndValue("Filters rule:", indexFilter + "; " + optMethod + "; " + indexPriority);

				#endregion

				#region Response

				ws.AddSectionHeader("Response");

				string taskType = "";
				switch (policy.ResponseType)
				{
					case SelneNiaCore.DAL.ResponseType.Reorg:
						taskType += "Reorganize";
						break;
					case SelneNiaCore.DAL.ResponseType.Rebuild:
						taskType += "Rebuild";
						break;
				}

				// Online/offline and SORT_IN_TEMP are added only for Rebuild, so a Reorganize
				// response never mentions them; Rebuild with both flags set gives "Rebuild online
				// with SORT_IN_TEMP".
				if (policy.ResponseType == SelneNiaCore.DAL.ResponseType.Rebuild)
				{
					if (policy.IsRebuildOnline)
					{
						taskType += " online";
					}
					else
					{
						taskType += " offline";
					}

					if (policy.IsRebuildSortInTemp)
					{
						taskType += " with SORT_IN_TEMP";
					}
				}

				string response = "";

				if (policy.IsToDo)
				{
					response = "Add To Do item";
				}
				else
				{
					response = "Use automated response";
				}

				// The prefix is always present, so an UpdateStatistics value without a case yields
				// "Update statistics " with nothing after it.
				string updateStats = "Update statistics ";
				switch (policy.UpdateStatistics)
				{
					case SelneNiaCore.DAL.UpdateStatistics.Always:
						updateStats += "before analysis";
						break;
					case SelneNiaCore.DAL.UpdateStatistics.BeforeOptimization:
						updateStats += "before optimization";
						break;
					case SelneNiaCore.DAL.UpdateStatistics.Never:
						updateStats += "never";
						break;
				}


				ws.AddPropertyAndValue("Response rule:", taskType + ", " + response + ", " + updateStats);

				#endregion

				#region Schedule

				ws.AddSectionHeader("Schedule");

				// Starts as "Unknown" so a ScheduleType without a case still shows a value.
				string schedType = "Unknown";
				switch (policy.ScheduleType)
				{
					case SelneNiaCore.DAL.ScheduleType.Interval:
						schedType = string.Format("Interval every {0} minutes", policy.IntervalMinutes);
						break;
					case SelneNiaCore.DAL.ScheduleType.Daily:
						// Each selected day adds a bracketed tag padded with spaces. Monday and
						// Friday give " [Mon]  [Fri] " with a double space between the tags, and
						// with no day selected the text ends at "on".
						string days = "";
						if (policy.OnSunday) { days += " [Sun] "; }
						if (policy.OnMonday) { days += " [Mon] "; }
						if (policy.OnTuesday) { days += " [Tue] "; }
						if (policy.OnWednesday) { days += " [Wed] "; }
						if (policy.OnThursday) { days += " [Thu] "; }
						if (policy.OnFriday) { days += " [Fri] "; }
						if (policy.OnSaturday) { days += " [Sat] "; }
						// Times are converted with ToLocalTime and shown in the current culture's
						// short time format; Daily shows only the time of day, while the Once case
						// shows the full local date and time.
						schedType = string.Format("Daily at {0} on{1}", policy.StartTime.ToLocalTime().ToShortTimeString(), days);
						break;
					case SelneNiaCore.DAL.ScheduleType.RunOnce:
						schedType = string.Format("Run once on {0}", policy.StartTime.ToLocalTime());
						break;
				}

				string schedNotes;
				// The force-stop clause is added only inside a restricted window; IsForceStop
				// alone does not change the text.
				if (policy.IsRestrictedToWindow)
				{
					schedNotes = string.Format("Execute only between {0} and {1}", policy.WindowStart.ToLocalTime().ToShortTimeString(),
																				   policy.WindowEnd.ToLocalTime().ToShortTimeString());
					if (policy.IsForceStop)
					{
						schedNotes += " and force Policy to stop running at the end of the window";
					}
				}
				else
				{
					schedNotes = "None";
				}

				string schedEnabled;
				if (policy.IsScheduled)
				{
					schedEnabled = "Enabled";
				}
				else
				{
					schedEnabled = "Disabled";
				}

				// The three schedule rows are added only after all their strings are built, in the
				// order status, schedule, restrictions.
				ws.AddPropertyAndValue("Status:", schedEnabled);
				ws.AddPropertyAndValue("Schedule:", schedType);
				ws.AddPropertyAndValue("Restrictions:", schedNotes);

				#endregion

				#region Caution Threshold

				ws.AddSectionHeader("Resource Check");

				// Loop through all the ResourceChecks and build them into a nice string
				sb.Remove(0, sb.Length);
				// Only enabled checks are listed. The first one starts with "When " and each later
				// one goes on a new HTML line after "And ", so two checks give "When <B>A</B> ...
				// <BR>And <B>B</B> ...".
				if (policy.ResourceChecks != null)
				{
					foreach (PolicyToResourceCheckRecord r in policy.ResourceChecks)
					{
						if (r.IsEnabled)
						{
							if (sb.Length > 0)
								sb.Append("<BR>And ");
							else
								sb.Append("When ");
							sb.Append("<B>" + r.Name + "</B> " + r.ComparisonName + " <B>" + r.Value.ToString() + "</B>");
						}
					}
				}

				// Covers both a null ResourceChecks list and a list with no enabled entries.
				if (sb.Length == 0)
					sb.Append("<B>Always</B> - No Resource Check enabled for this policy");

				ws.AddPropertyAndValue("Allow execution:", sb.ToString());

				// Describe the delay after which the policy is cancelled
				sb.Remove(0, sb.Length);
				// A DelayFrequencyType without a case leaves sb empty after the clear above, so
				// the row shows a blank value.
				switch (policy.CancelRCKAfterDelayFreq)
				{
					case DelayFrequencyType.Never:
						sb.Append("Never");
						break;
					case DelayFrequencyType.Minutes:
						sb.Append(policy.CancelRCKAfterDelayDuration.ToString() + " minutes");
						break;
					case DelayFrequencyType.Hours:
						sb.Append(policy.CancelRCKAfterDelayDuration.ToString() + " hours");
						break;
					case DelayFrequencyType.Days:
						sb.Append(policy.CancelRCKAfterDelayDuration.ToString() + " days");
						break;
				}
				ws.AddPropertyAndValue("Cancel policy after a delay of:", sb.ToString());

				#endregion

				#region Alerts Summary

				ws.AddSectionHeader("Alerts");

				// With a null Alerts list the whole section collapses to one row labelled "None",
				// and the recipient list is not read.
				if (policy.Alerts != null)
				{
					//Loop through the alerts and collect them into the email and eventlog lists
					sb.Remove(0, sb.Length);
					// Alerts is walked twice, once for the Email flag here and once for EventLog
					// below, so an alert flagged for both appears in both rows; names are joined
					// with <BR>, and an empty result shows "None".
					foreach (PolicyToAlertRecord r in policy.Alerts)
					{
						if (r.Email)
						{
							if (sb.Length > 0) sb.Append("<BR>");
							sb.Append(r.Name);
						}
					}
					ws.AddPropertyAndValue("Send emails for:", sb.Length > 0 ? sb.ToString() : "None");

					sb.Remove(0, sb.Length);
					// Recipients come from the policy's list, not from the
					// individual alert records.
					foreach (string s in policy.AlertRecipientList(AlertId.None))
					{
						if (sb.Length > 0) sb.Append("<BR>");
						sb.Append(s);
					}
					ws.AddPropertyAndValue("Send emails to:", sb.Length > 0 ? sb.ToString() : "None");

					sb.Remove(0, sb.Length);
					foreach (PolicyToAlertRecord r in policy.Alerts)
					{
						if (r.EventLog)
						{
							if (sb.Length > 0) sb.Append("<BR>");
							sb.Append(r.Name);
						}
					}
					ws.AddPropertyAndValue("Add event log entry for:", sb.Length > 0 ? sb.ToString() : "None");
				}
				else
				{
					ws.AddPropertyAndValue("None", "");
				}

				#endregion

				#region General Summary

				ws.AddSectionHeader("Summary");

				ws.AddPropertyAndValue("Name:", policy.Name);
				ws.AddPropertyAndValue("Description:", policy.Description);

				string created = policy.Created.ToLocalTime().ToShortDateString();
				string lastModified = "";
				// DateTime.MinValue marks a policy with no modification date, and then the
				// last-modified clause is left out entirely.
				if (policy.LastModified != DateTime.MinValue)
				{
					lastModified = "; Last modified on " + string.Format("{0}", policy.LastModified.ToLocalTime().ToShortDateString());
				}
				string statusEnabled = (policy.IsEnabled) ? "Policy enabled" : "Policy disabled";
				string serverityLevelRank = "";
				// Only Caution and Critical produce text; any other level leaves the status ending
				// in "; ".
				switch (policy.SeverityLevel)
				{
					case SeverityLevel.Caution:
						serverityLevelRank = "Severity level ranking is Caution";
						break;
					case SeverityLevel.Critical:
						serverityLevelRank = "Severity level ranking Critical";
						break;
				}

				// Yields, for example, "Policy enabled; Created on <date>; Last modified on
				// <date>; Severity level ranking is Caution", with dates in the local short date
				// format.
				ws.AddPropertyAndValue("Status:", string.Format("{0}; Created on {1}{2}; {3}",
																statusEnabled, created, lastModified,
																serverityLevelRank
															  )
									  );

				#endregion
			}
			catch (Exception e)
			{
				_logX.Error(string.Format("SelneNia.UI.Controls.PolicyWizard.PolicyWizardHelper.BuildSummary: {0}\n{1}\n{2}",
										e.Message, e.StackTrace, e.Source));
				throw;
			}

			// Reached only when every section was added without an exception.
			return ws.GetHtmlDocumentText();
		}

		/// <summary>
		/// Build the plain text summary from the Policy object
		/// </summary>
		/// <param name="policy"></param>
		/// <returns></returns>
		public static string BuildTextSummary(Policy policy)
		{
			// ret grows by string concatenation, one CRLF-terminated line per rule, with the
			// severity line last and unterminated.
			string ret = "";

			try
			{
				string scope = "";
				switch (policy.IndexType)
				{
					case SelneNiaCore.DAL.IndexType.All:
						scope = "all indexes";
						break;
					case SelneNiaCore.DAL.IndexType.Clustered:
						scope = "clustered indexes only";
						break;
					case SelneNiaCore.DAL.IndexType.Nonclustered:
						scope = "non-clustered indexes only";
						break;
				}

				// Unlike the HTML summary, this version has no server scope, resource check, alert
				// or statistics text, and the narrower targets end in "only".
				ret += string.Format("Target {0}\r\n", scope);

				string analyzeType = "";
				switch (policy.AnalyzeFrequencyType)
				{
					case SelneNiaCore.DAL.AnalyzeFrequencyType.Always:
						analyzeType = "Always";
						break;
					case SelneNiaCore.DAL.AnalyzeFrequencyType.Minutes:
						analyzeType = "minutes";
						break;
					case SelneNiaCore.DAL.AnalyzeFrequencyType.Hours:
						analyzeType = "hours";
						break;
					case SelneNiaCore.DAL.AnalyzeFrequencyType.Days:
						analyzeType = "days";
						break;
				}
				string analyzeRenewal;
				if (policy.AnalyzeFrequencyType == SelneNiaCore.DAL.AnalyzeFrequencyType.Always)
				{
					analyzeRenewal = string.Format("Analysis renewal - {0}", analyzeType);
				}
				else
				{
					analyzeRenewal = string.Format("Analysis renewal every - {0} {1}", policy.AnalyzeFrequencyEvery, analyzeType);
				}

				string threshHoldRule = "";
				string fragRule = "";
				if (policy.IsFragmentation)
				{
					fragRule = string.Format("Fragmentation > {0}%", policy.FragmentationThreshold);
					threshHoldRule = fragRule;
				}
				string scanDensityRule = "";
				if (policy.IsScanDensity)
				{
					scanDensityRule = string.Format("Scan Density < {0}%", policy.ScanDensityThreshold);
				}

				if (policy.IsFragmentation && policy.IsScanDensity)
				{
					threshHoldRule += " or " + scanDensityRule;
				}
				else if (policy.IsScanDensity && !policy.IsFragmentation)
				{
					threshHoldRule += scanDensityRule;
				}

				ret += string.Format("{0}\r\n", analyzeRenewal);
				// With neither threshold flag set this line reads "Select indexes with " and
				// nothing more.
				ret += string.Format("Select indexes with {0}\r\n", threshHoldRule);

				string indexFilter = "";
				string minPageCount = string.Format("{0}", policy.MinPageCount);
				string maxPageCount = string.Format("{0}", policy.MaxPageCount);

				if (policy.IsMinPageCount && !policy.IsMaxPageCount)
				{
					indexFilter = "Page count minimum = " + minPageCount;
				}
				else if (!policy.IsMinPageCount && policy.IsMaxPageCount)
				{
					indexFilter = "Page count maximum = " + maxPageCount;
				}
				else if (policy.IsMinPageCount && policy.IsMaxPageCount)
				{
					indexFilter = "Page count minimum = " + minPageCount + " and maximum = " + maxPageCount;
				}
				else
				{
					indexFilter = "Page count excluded";
				}

				string optMethod = "";
				switch (policy.OptimizeScope)
				{
					case SelneNiaCore.DAL.OptimizeScope.All:
						optMethod = "All qualified indexes";
						break;
					case SelneNiaCore.DAL.OptimizeScope.TopX:
						optMethod = string.Format("Top {0} of the qualified indexes", policy.OptimizeTopX);
						break;
					case SelneNiaCore.DAL.OptimizeScope.TopPercent:
						optMethod = string.Format("Top {0}% of the qualified indexes", policy.OptimizeTopPercent);
						break;

				}

				string indexPriorityRule = "";
				switch (policy.IndexPriorityType)
				{
					case SelneNiaCore.DAL.IndexPriorityType.FragmentedDescendingOrder:
						indexPriorityRule = "Order by Fragmented (Descending)";
						break;
					case SelneNiaCore.DAL.IndexPriorityType.ScanDensityAscendingOrder:
						indexPriorityRule = "Order by Scan Density (Ascending)";
						break;
					case SelneNiaCore.DAL.IndexPriorityType.PageCountDescendingOrder:
						indexPriorityRule = "Order by Page Count (Descending)";
						break;
				}

				// The lines come out as page-count filter, priority, then optimize scope, which is
				// a different order from the HTML row.
				ret += string.Format("{0}\r\n", indexFilter);
				ret += string.Format("{0}\r\n", indexPriorityRule);
				ret += string.Format("Optimize {0}\r\n", optMethod);

				string taskType = "";
				switch (policy.ResponseType)
				{
					case SelneNiaCore.DAL.ResponseType.Reorg:
						taskType += "Reorganize";
						break;
					case SelneNiaCore.DAL.ResponseType.Rebuild:
						taskType += "Rebuild";
						break;
				}

				// Same rule as the HTML form, but with capitalised "Online" and "Offline".
				if (policy.ResponseType == SelneNiaCore.DAL.ResponseType.Rebuild)
				{
					if (policy.IsRebuildOnline)
					{
						taskType += " Online";
					}
					else
					{
						taskType += " Offline";
					}

					if (policy.IsRebuildSortInTemp)
					{
						taskType += " with SORT_IN_TEMP";
					}
				}

				string response = "";

				if (policy.IsToDo)
				{
					response = "Add To Do item";
				}
				else
				{
					response = "Use automated response";
				}

				// Unlike the HTML response row, no update-statistics clause is added here.
				ret += string.Format("{0}, {1}\r\n", taskType, response);

				string schedType = "Unknown";
				switch (policy.ScheduleType)
				{
					case SelneNiaCore.DAL.ScheduleType.Interval:
						schedType = string.Format("Interval every {0} minutes", policy.IntervalMinutes);
						break;
					case SelneNiaCore.DAL.ScheduleType.Daily:
						string days = "";
						if (policy.OnSunday) { days += " [Sun] "; }
						if (policy.OnMonday) { days += " [Mon] "; }
						if (policy.OnTuesday) { days += " [Tue] "; }
						if (policy.OnWednesday) { days += " [Wed] "; }
						if (policy.OnThursday) { days += " [Thu] "; }
						if (policy.OnFriday) { days += " [Fri] "; }
						if (policy.OnSaturday) { days += " [Sat] "; }
						schedType = string.Format("Daily at {0} on{1}", policy.StartTime.ToLocalTime().ToShortTimeString(), days);
						break;
					case SelneNiaCore.DAL.ScheduleType.RunOnce:
						schedType = string.Format("Run once on {0}", policy.StartTime.ToLocalTime());
						break;
				}

				string schedNotes;
				if (policy.IsRestrictedToWindow)
				{
					schedNotes = string.Format("Execute only between {0} and {1}", policy.WindowStart.ToLocalTime().ToShortTimeString(),
																				   policy.WindowEnd.ToLocalTime().ToShortTimeString());
					if (policy.IsForceStop)
					{
						schedNotes += " and force Policy to stop running at the end of the window";
					}
				}
				else
				{
					schedNotes = "None";
				}
				
				ret += string.Format("Schedule is {0}\r\n", schedType);
				ret += string.Format("Schedule restrictions - {0}\r\n", schedNotes);

				string servityLevelRank = "";
				switch (policy.SeverityLevel)
				{
					case SeverityLevel.Caution:
						servityLevelRank = "Severity level ranking is Caution";
						break;
					case SeverityLevel.Critical:
						servityLevelRank = "Severity level ranking Critical";
						break;
				}

				// Appended without a line break, so the result does not end with its own CRLF; an
				// unhandled severity leaves the text ending with the restrictions line's CRLF.
				ret += string.Format("{0}", servityLevelRank);
			}
			catch (Exception e)
			{
				// Logged and rethrown, as in BuildSummary, so no partial text is returned.
				_logX.Error(string.Format("SelneNia.UI.Controls.PolicyWizard.PolicyWizardHelper.BuildTextSummary: {0}\n{1}\n{2}",
										e.Message, e.StackTrace, e.Source));
				throw;
			}

			return ret;
		}

		/// <summary>
		/// Builds "Server1,Server2" from PolicyRules, optionally followed by ".  Excluding: A, B".
		/// Each rule's target item is resolved through SDTICache to its server, and servers are
		/// de-duplicated by Name, so several targets on one server add it only once.
		/// </summary>
		private static string GetServerIncludeScope(Policy policy)
		{
			string ret = "";

			// A null rule list yields an empty scope without logging anything.
			if (policy.PolicyRules == null)
			{
				return ret;
			}

			try
			{
				List<SelneNiaCore.Server> serversIncluded = new List<Server>();
				List<SelneNiaCore.Server> serversExcluded = new List<Server>();
				bool hasServersExcluded = false;

				// An empty rule list is shown as a single placeholder server named "No servers
				// selected".
				if (policy.PolicyRules.Count == 0)
				{
					SelneNiaCore.Server server = new SelneNiaCore.Server();
					server.Name = "No servers selected";
					serversIncluded.Add(server);
				}
				else
				{
					foreach (SelneNiaCore.DAL.PolicyToSDTIRecord r in policy.PolicyRules)
					{
						SelneNiaCore.Server server = new SelneNiaCore.Server();

						// A rule whose target id equals this fixed value adds the "All Registered
						// Servers" entry and switches on exclusion listing. Exclusions are
						// collected only after that rule has been seen, so excluded rules earlier
						// in PolicyRules are skipped, and without that rule none are shown.
						if (r.idTargetItem == -2000000001)
						{
							// Check to see of this is all registered servers if so just reutrn "All Servers Registered" as the scope
							server.Name = "All Registered Servers";
							serversIncluded.Add(server);
							hasServersExcluded = true;
						}
						else if (r.IsExcluded)
						{
							if (hasServersExcluded)
							{
								// Same two-step lookup as for included rules: the target item
								// record first, then the server it belongs to.
								SelneNiaCore.DAL.SDTIRecord sdtiT = SDTICache.GetSDTIRecord(r.idTargetItem);
								server = SDTICache.GetServer(sdtiT.ServerId);
								SelneNiaCore.Server candidate = serversExcluded.Find(s => s.Name == server.Name);
								if (candidate == null)
								{
									serversExcluded.Add(server);
								}
							}
						}
						else
						{
							SelneNiaCore.DAL.SDTIRecord sdti = SDTICache.GetSDTIRecord(r.idTargetItem);
							server = SDTICache.GetServer(sdti.ServerId);
							SelneNiaCore.Server candidate = serversIncluded.Find(s => s.Name == server.Name);
							if (candidate == null)
							{
								serversIncluded.Add(server);
							}
						}
					}
				}
				// Included names are joined with a bare comma and no space, for example
				// "SQL01,SQL02".
				foreach (SelneNiaCore.Server server in serversIncluded)
				{
					if (ret != "")
						ret += ",";

					ret += server.Name;
				}
				// If the all-servers rule was seen but nothing was excluded, excluded stays empty
				// and nothing is appended.
				if (hasServersExcluded)
				{
					string excluded = "";
					foreach (SelneNiaCore.Server server in serversExcluded)
					{
						if (string.IsNullOrEmpty(excluded))
						{
							excluded = ".  Excluding: ";
						}
						else
						{
							excluded += ", ";
						}

						excluded += server.Name;
					}

					ret += excluded;
				}
			}
			catch (Exception e)
			{
				// Failures, such as a lookup that throws, are logged and not rethrown; the names
				// built so far are returned, so the Targets row shows a partial or empty scope.
				_logX.Error(string.Format("SelneNia.UI.Controls.PolicyWizard.PolicyWizardHelper.GetServerIncludeScope: {0}\n{1}\n{2}",
										e.Message, e.StackTrace, e.Source));
			}

			return ret;
		}
		#endregion
	}
}
