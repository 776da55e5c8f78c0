// Stand-in for NinjaTrader 8: the NinjaScript states, settings, attribute and base classes that the custom files use.
using System;
using System.Collections.Generic;

namespace NinjaTrader.NinjaScript
{
    /// <summary>
    /// NinjaTrader also has Configure, Transition, Realtime and Terminated, which this stub lacks.
    /// </summary>
    public enum State { SetDefaults, DataLoaded, Historical }

    public enum Calculate { OnBarClose }

    public enum RealtimeErrorHandling { IgnoreAllErrors }

    [AttributeUsage(AttributeTargets.Property)]
    public class NinjaScriptPropertyAttribute : Attribute
    {
    }

    public abstract class PerformanceMetricBase
    {
    }

    // Values of one bar series, indexed by bars ago: [0] is the current bar.
    public class Series<T>
    {
        private readonly List<T> values = new List<T>();

        public T this[int barsAgo]
        {
            get { return values[values.Count - 1 - barsAgo]; }
        }

        internal void Add(T value)
        {
            values.Add(value);
        }
    }
}

namespace NinjaTrader.Data
{
    public class Bars
    {
        public bool IsFirstBarOfSession { get; internal set; }
    }
}
