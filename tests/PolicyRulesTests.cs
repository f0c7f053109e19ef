/*
 * Checks the in-memory rules of Policy without touching a database: which rules decide whether an
 * index is covered, how index type, page count and threshold turn fragmentation into a FragLevel,
 * when CalcRunTimeNext places the next run for interval and daily schedules, how a time window
 * moves a run and limits TimeUntilForceStop, and how CompareByNextRunTime orders policies. Each
 * test builds its Policy and Index objects by hand, so the results depend only on the values set
 * in the test.
 */
using System;
using System.Collections.Generic;
using SelneNiaCore;
using SelneNiaCore.DAL;
using Xunit;

namespace SelneNia.Tests
{
    /// <summary>The policy rules the scheduler and the explorer rest on; no database involved.</summary>
    public class PolicyRulesTests
    {
        /// <summary>
        /// Builds an index with Id and IndexId both set to the given id, so one number identifies
        /// it at both levels; the table, database and server ids are what the policy rules are
        /// matched against.
        /// </summary>
        private static Index NewIndex(int id, int table, int database, int server, bool clustered, double frag, long pages)
        {
            Index index = new Index();
            index.Id = id;
            index.IndexId = id;
            index.TableId = table;
            index.DatabaseId = database;
            index.ServerId = server;
            index.IsClustered = clustered;
            // An AnalysisState of 1 gives every index a rateable state; the unanalyzed case at the
            // end of the second test overrides it to get Unknown.
            index.AnalysisState = 1;
            index.AvgFragPercent = frag;
            index.CountPages = pages;
            return index;
        }

        /// <summary>
        /// A rule targets one SDTI id and either includes or excludes it; Policy.IsCovered weighs a
        /// list of these against an index's ids.
        /// </summary>
        private static PolicyToSDTIRecord Rule(int target, bool excluded)
        {
            PolicyToSDTIRecord rule = new PolicyToSDTIRecord();
            rule.idTargetItem = target;
            rule.IsExcluded = excluded;
            return rule;
        }

        [Fact]
        public void MostSpecificRuleDecidesCoverage()
        {
            Policy policy = new Policy();
            // The three rules form a chain from broad to narrow: the first rule, a server
            // exclusion for server 10, and a table inclusion for table 300 that sits inside the
            // excluded server.
            policy.PolicyRules = new List<PolicyToSDTIRecord> { Rule(-2000000001, false), Rule(10, true), Rule(300, false) };

            Assert.True(policy.IsCovered(NewIndex(1000, 200, 20, 2, true, 50, 100)));      // all servers
            // Database 11 and table 100 match no rule, so the server-level exclusion of server 10
            // is the narrowest match and wins.
            Assert.False(policy.IsCovered(NewIndex(1001, 100, 11, 10, true, 50, 100)));    // server 10 excluded
            // Same server 10, but table 300 has its own inclusion, which is more specific than the
            // server exclusion and so takes precedence.
            Assert.True(policy.IsCovered(NewIndex(1002, 300, 12, 10, true, 50, 100)));     // table 300 included again
            // With an empty rule list nothing matches, so the index from the first assertion is no
            // longer covered.
            policy.PolicyRules = new List<PolicyToSDTIRecord>();
            Assert.False(policy.IsCovered(NewIndex(1000, 200, 20, 2, true, 50, 100)));
        }

        [Fact]
        public void IndexTypeAndPageCountExcludeAndThresholdsRate()
        {
            Policy policy = new Policy();
            policy.PolicyRules = new List<PolicyToSDTIRecord> { Rule(-2000000001, false) };
            policy.IndexType = IndexType.Clustered;
            policy.FragmentationThreshold = 30;
            policy.IsMinPageCount = true;
            policy.MinPageCount = 10;

            // The policy is limited to clustered indexes, so a nonclustered index is not covered
            // by type and GetFragLevel rates it Excluded whatever its fragmentation.
            Assert.False(policy.IsCoveredByIndexType(NewIndex(1, 2, 3, 4, false, 50, 100)));
            Assert.Equal(FragLevel.Excluded, policy.GetFragLevel(NewIndex(1, 2, 3, 4, false, 50, 100)));
            // Clustered, but 5 pages is below MinPageCount 10 with IsMinPageCount on, so it is
            // Excluded before fragmentation is looked at.
            Assert.Equal(FragLevel.Excluded, policy.GetFragLevel(NewIndex(1, 2, 3, 4, true, 50, 5)));
            Assert.Equal(FragLevel.Critical, policy.GetFragLevel(NewIndex(1, 2, 3, 4, true, 50, 100)));
            // Fragmentation exactly at the threshold of 30 is Acceptable, so only values above it
            // are rated; 50 above gives Critical under the default severity.
            Assert.Equal(FragLevel.Acceptable, policy.GetFragLevel(NewIndex(1, 2, 3, 4, true, 30, 100)));
            // The severity level decides which level an over-threshold index gets: switching to
            // Caution turns the same 50 percent from Critical into Caution.
            policy.SeverityLevel = SeverityLevel.Caution;
            Assert.Equal(FragLevel.Caution, policy.GetFragLevel(NewIndex(1, 2, 3, 4, true, 50, 100)));

            Index unanalyzed = NewIndex(1, 2, 3, 4, true, -1, 0);
            // With AnalysisState -2000000001 the rating is Unknown, even though the index passes
            // the type and page checks.
            unanalyzed.AnalysisState = -2000000001;
            Assert.Equal(FragLevel.Unknown, policy.GetFragLevel(unanalyzed));
        }

        [Fact]
        public void IntervalScheduleRunsAtTheNextSlotAfterNow()
        {
            Policy policy = new Policy();
            policy.IsScheduled = true;
            policy.ScheduleType = ScheduleType.Interval;
            policy.IntervalMinutes = 60;
            // Slots fall every 60 minutes from a start 90 minutes ago: at -90, -30 and +30
            // minutes, so the next one is about 30 minutes ahead; the 29 to 31 range allows for
            // the time the test takes.
            policy.StartTime = DateTime.UtcNow.AddMinutes(-90);
            policy.CalcRunTimeNext();
            TimeSpan ahead = policy.NextAutoRun - DateTime.UtcNow;
            Assert.InRange(ahead.TotalMinutes, 29, 31);

            // A disabled policy gets no next run: CalcRunTimeNext leaves NextAutoRun at
            // DateTime.MinValue even though the schedule is still set.
            policy.IsEnabled = false;
            policy.CalcRunTimeNext();
            Assert.Equal(DateTime.MinValue, policy.NextAutoRun);
        }

        [Fact]
        public void DailyScheduleSkipsDaysNotChosen()
        {
            Policy policy = new Policy();
            policy.IsScheduled = true;
            policy.ScheduleType = ScheduleType.Daily;
            DateTime localNow = DateTime.Now;
            // StartTime is stored in UTC but its time of day is 03:00 local, which is what the
            // daily schedule keeps.
            policy.StartTime = localNow.Date.AddHours(3).ToUniversalTime();
            // Picking the day two days ahead means both today's and tomorrow's 03:00 slots fall on
            // days that are not chosen, whatever the current hour.
            DayOfWeek chosen = localNow.AddDays(2).DayOfWeek;
            policy.OnMonday = chosen == DayOfWeek.Monday; policy.OnTuesday = chosen == DayOfWeek.Tuesday;
            policy.OnWednesday = chosen == DayOfWeek.Wednesday; policy.OnThursday = chosen == DayOfWeek.Thursday;
            policy.OnFriday = chosen == DayOfWeek.Friday; policy.OnSaturday = chosen == DayOfWeek.Saturday;
            policy.OnSunday = chosen == DayOfWeek.Sunday;

            policy.CalcRunTimeNext();

            // Compared in local time, because the chosen weekday and the 03:00 start are local
            // values.
            Assert.Equal(localNow.Date.AddDays(2).AddHours(3), policy.NextAutoRun.ToLocalTime());
        }

        [Fact]
        public void WindowMovesARunToItsStartAndBoundsTheForceStop()
        {
            Policy policy = new Policy();
            policy.IsRestrictedToWindow = true;
            DateTime today = DateTime.Now.Date;
            policy.WindowStart = today.AddHours(22).ToUniversalTime();
            // End before start on the clock means the window runs from 22:00 through midnight to
            // 02:00.
            policy.WindowEnd = today.AddHours(2).ToUniversalTime();    // window crosses midnight

            DateTime inside = today.AddHours(23).ToUniversalTime();
            DateTime early = today.AddHours(1).ToUniversalTime();
            DateTime outside = today.AddHours(12).ToUniversalTime();
            // Times inside the window come back unchanged, both before midnight (23:00) and after
            // it (01:00).
            Assert.Equal(inside, policy.InsureIsLegalTimeToExecute(inside, false));
            Assert.Equal(early, policy.InsureIsLegalTimeToExecute(early, false));
            // Noon is outside the window, so the run is moved forward to the window's start at
            // 22:00 the same day.
            Assert.Equal(today.AddHours(22), policy.InsureIsLegalTimeToExecute(outside, false).ToLocalTime());

            DateTime now = DateTime.Now;
            policy.WindowStart = now.AddHours(-1).ToUniversalTime();
            policy.WindowEnd = now.AddHours(2).ToUniversalTime();
            // The window started an hour ago and ends two hours from now, so the time left is just
            // under two hours; the one-minute slack covers the time between reading Now and the
            // call.
            Assert.InRange(policy.TimeUntilForceStop(), TimeSpan.FromHours(2) - TimeSpan.FromMinutes(1), TimeSpan.FromHours(2));
            policy.WindowStart = now.AddHours(1).ToUniversalTime();
            // Once the window start moves an hour into the future, the current time is outside the
            // window and the time until force stop is zero.
            Assert.Equal(TimeSpan.Zero, policy.TimeUntilForceStop());
        }

        [Fact]
        public void PoliciesAreOrderedByNextRun()
        {
            Policy later = new Policy(), sooner = new Policy();
            later.NextAutoRun = DateTime.UtcNow.AddHours(2);
            sooner.NextAutoRun = DateTime.UtcNow.AddHours(1);
            List<Policy> list = new List<Policy> { later, sooner };
            // CompareByNextRunTime sorts ascending, so the policy due an hour from now comes
            // before the one due in two hours.
            list.Sort(Policy.CompareByNextRunTime);
            Assert.Same(sooner, list[0]);
        }
    }
}
