/*
 * Checks how WebsiteSettings.ResolveEnum turns a ReportIntervalEnum into a date range relative to
 * today, and the display texts of enum values that share one meaning. Resolve waits on the async
 * call synchronously with an empty second argument.
 */
using GuardianWebCore.Models;
using UMS.Data.Models.Absence;
using Xunit;

namespace EnterpriseApplications.Tests
{
    public class ReportIntervalTests
    {
        /// <summary>
        /// GetAwaiter().GetResult() lets these synchronous facts wait for the result, and it
        /// rethrows a failure unwrapped rather than as an AggregateException.
        /// </summary>
        static ReportInterval Resolve(ReportIntervalEnum interval) => WebsiteSettings.ResolveEnum(interval, "").GetAwaiter().GetResult();

        [Fact]
        public void ThisMonthRunsFromTheFirstUntilToday()
        {
            ReportInterval interval = Resolve(ReportIntervalEnum.ThisMonth);

            Assert.Equal(new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1), interval.FromDate);
            Assert.Equal(DateTime.Today, interval.ToDate);
        }

        [Fact]
        public void LastMonthIsTheWholePreviousMonthUnderBothNames()
        {
            DateTime monthAgo = DateTime.Today.AddMonths(-1);
            // Both names give the month of a month ago, from day 1 to DaysInMonth of that month,
            // and both report LastMonth as their type.
            foreach (ReportIntervalEnum name in new[] { ReportIntervalEnum.LastMonth, ReportIntervalEnum.PreviousMonth })
            {
                ReportInterval interval = Resolve(name);

                Assert.Equal(new DateTime(monthAgo.Year, monthAgo.Month, 1), interval.FromDate);
                Assert.Equal(new DateTime(monthAgo.Year, monthAgo.Month, DateTime.DaysInMonth(monthAgo.Year, monthAgo.Month)), interval.ToDate);
                Assert.Equal(ReportIntervalEnum.LastMonth, interval.Type);
            }
        }

        [Fact]
        public void AnIntervalWithoutRuleFallsBackToTheLast30Days()
        {
            // Last2Months has no rule of its own, so the result is the default: 30 days back to
            // today, typed Last30Days.
            ReportInterval interval = Resolve(ReportIntervalEnum.Last2Months);

            Assert.Equal(DateTime.Today.AddDays(-30), interval.FromDate);
            Assert.Equal(DateTime.Today, interval.ToDate);
            Assert.Equal(ReportIntervalEnum.Last30Days, interval.Type);
        }

        [Fact]
        public void AValueWithSeveralNamesShowsOneText()
        {
            // The interval drop-downs leave out the entry whose text is "Mixed".
            Assert.Equal("Mixed", ReportIntervalEnum.Mix.GetStringValue());
            // Range and CustomInterval share one text, so a list built from texts shows a single
            // entry for both.
            Assert.Equal(ReportIntervalEnum.Range.GetStringValue(), ReportIntervalEnum.CustomInterval.GetStringValue());
        }
    }
}
