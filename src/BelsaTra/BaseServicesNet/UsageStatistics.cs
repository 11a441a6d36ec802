/*
 * Sends single values at once through UserDataEvents.StatsRequest and collects aggregated values
 * per key in a shared dictionary. The first aggregated value starts a timer that fires every five
 * minutes. Each tick copies and empties the dictionary under its lock, then sends count, sum, min,
 * max and average for each key outside the lock. The timer is never stopped, so values reported
 * after a tick count toward the next period.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using BelsaTra.Utils;
using IxroVex;

namespace BelsaTra.BaseServicesNet
{
    /// <summary>
    /// Usage statistics of the application, sent with the usage events (stats/&lt;domain&gt;).
    /// Single values are sent at once; aggregated values (e.g. response times) are summed up
    /// per key and sent as count, sum, min, max and average once per period.
    /// </summary>
    public static class UsageStatistics
    {
        private const string ValuesDomain = "usage";
        private const string AggregatesDomain = "aggregate";

        private static readonly TimeSpan AggregatePeriod = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Shared by callers and the timer thread; each access happens under a lock on this
        /// dictionary.
        /// </summary>
        private static readonly Dictionary<string, Aggregate> aggregates = new Dictionary<string, Aggregate>();
        private static Timer aggregateTimer;

        private class Aggregate
        {
            public int Count;
            public long Sum;
            public int Min;
            public int Max;
        }

        public static void Report(string key, string value)
        {
            UserDataEvents.StatsRequest(ValuesDomain, key, value);
        }

        public static void Report(string key, int value)
        {
            UserDataEvents.StatsRequest(ValuesDomain, key, value);
        }

        public static void ReportAggregateValue(string key, int value)
        {
            lock (aggregates)
            {
                Aggregate aggregate;
                if (!aggregates.TryGetValue(key, out aggregate))
                {
                    aggregate = new Aggregate();
                    // Min and Max start at the first value so the comparisons below never keep a
                    // default 0; values 40 then 60 give Min 40 and Max 60.
                    aggregate.Min = value;
                    aggregate.Max = value;
                    aggregates.Add(key, aggregate);
                }
                aggregate.Count++;
                aggregate.Sum += value;
                aggregate.Min = Math.Min(aggregate.Min, value);
                aggregate.Max = Math.Max(aggregate.Max, value);

                if (aggregateTimer == null)
                {
                    // Created once, on the first aggregated value; the first tick and each later
                    // one come five minutes apart.
                    aggregateTimer = new Timer(SendAggregates, null, AggregatePeriod, AggregatePeriod);
                }
            }
        }

        private static void SendAggregates(object state)
        {
            List<KeyValuePair<string, Aggregate>> pending;
            lock (aggregates)
            {
                pending = new List<KeyValuePair<string, Aggregate>>(aggregates);
                // Emptying starts the next period fresh, so a key with no new values is not sent
                // again.
                aggregates.Clear();
            }

            foreach (KeyValuePair<string, Aggregate> entry in pending)
            {
                Aggregate aggregate = entry.Value;
                Dictionary<string, object> value = new Dictionary<string, object>();
                value.Add("count", aggregate.Count);
                value.Add("sum", aggregate.Sum);
                value.Add("min", aggregate.Min);
                value.Add("max", aggregate.Max);
                // Integer division truncates, so sum 100 over count 3 gives 33; Count is at least
                // 1 because an entry exists only once a value was added.
                value.Add("avg", aggregate.Sum / aggregate.Count);
                UserDataEvents.StatsRequest(AggregatesDomain, entry.Key, value);
            }
        }
    }
}
