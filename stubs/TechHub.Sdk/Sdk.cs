// Stand-in for the host's SDK, which can't be had here: only the members that the plug-in,
// the example host and the tests call.
using MathNet.Numerics.Statistics;
using Torritix.TechHub.Common.Constants;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Torritix.Client.Framework.Interfaces
{
    /// <summary>The hosting agent that the host hands to a plug-in.</summary>
    public interface IAgent
    {
    }
}

namespace Torritix.TechHub.Common.Attributes
{
    /// <summary>Marks a plug-in class for the host.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DtpPluginAttribute(string id, string name, string description) : Attribute
    {
        public string Id { get; } = id;
        public string Name { get; } = name;
        public string Description { get; } = description;
    }

    /// <summary>Marks the record that holds an analysis' input data.</summary>
    public class AnalysisDependenciesAttribute : Attribute
    {
    }

    /// <summary>Marks the method that the host calls for an analysis.</summary>
    public class AnalysisMethodAttribute : Attribute
    {
    }
}

namespace Torritix.TechHub.Common.Utilities.BaseClasses
{
    /// <summary>Base class of analyzer plug-ins.</summary>
    public abstract class BaseAnalyzerPlugin
    {
        protected BaseAnalyzerPlugin(string logId)
        {
        }
    }
}

namespace Torritix.TechHub.Common.Constants
{
    /// <summary>Where a temperature sensor sits.</summary>
    public enum ThermalLocation
    {
        Cpu,
        Gpu,
        Battery,
        Skin,
    }
}

namespace Torritix.TechHub.Datatypes
{
    /// <summary>One temperature reading; no value when the sensor gave none.</summary>
    public record ThermalInfo(ThermalLocation Location, int? TemperatureInCelsius);

    /// <summary>A collected sample of an item.</summary>
    public record CollectionSample<T>(ItemId ItemId, DateTimeOffset Timestamp, T Data);
}

namespace Torritix.TechHub.AnalyticsDatatypes
{
    /// <summary>Thermal analysis of one item.</summary>
    public class ThermalAnalysis
    {
        public ThermalLocation Location { get; set; }
        public float? TemperatureInCelsiusGt100Percentage { get; set; }
        public float? TemperatureInCelsius90To100Percentage { get; set; }
        public float? TemperatureInCelsius80To90Percentage { get; set; }
        public float? TemperatureInCelsius70To80Percentage { get; set; }
        public float? TemperatureInCelsius60To70Percentage { get; set; }
        public float? TemperatureInCelsius50To60Percentage { get; set; }
        public float? TemperatureInCelsius40To50Percentage { get; set; }
        public float? TemperatureInCelsius30To40Percentage { get; set; }
        public float? TemperatureInCelsiusLe30Percentage { get; set; }
        public NumericalStatistics? TemperatureInCelsius { get; set; }
    }

    /// <summary>Statistics of a numerical measure.</summary>
    public class NumericalStatistics
    {
        public float? Maximum { get; set; }
        public float? Minimum { get; set; }
        public float? Average { get; set; }
        public float? StandardDeviation { get; set; }
        public float? Latest { get; set; }
    }

    /// <summary>An analysis result of an item, with the time it was made.</summary>
    public record AnalysisDatatypeItem<T>(T Value, ItemId ItemId, DateTime Time);
}

namespace Torritix.TechHub.Sdk.Common.Identifiers
{
    /// <summary>Identifies an item; <see cref="All"/> stands for every item.</summary>
    public record ItemId(string Value)
    {
        public static readonly ItemId All = new("*");

        public bool IsAll => this == All;
    }
}

namespace Torritix.TechHub.Common.Utilities.Helpers
{
    /// <summary>Statistics over numerical measures.</summary>
    public static class NumericalMeasureHelper
    {
        public record StatisticsResult<T>(T Min, T Max, double Average, double StandardDeviation)
            where T : struct, IComparable<T>, IConvertible, IEquatable<T>;

        /// <summary>Minimum, maximum, mean and population standard deviation of the values.</summary>
        public static StatisticsResult<T> ComputeStatistics<T>(IEnumerable<T> values)
            where T : struct, IComparable<T>, IConvertible, IEquatable<T>
        {
            var list = values.ToList();
            var doubles = list.Select(v => v.ToDouble(null)).ToList();
            return new(list.Min(), list.Max(), doubles.Mean(), doubles.PopulationStandardDeviation());
        }
    }
}

namespace Torritix.TechHub.Sdk.Common.Utilities.Extensions
{
    public static class Extensions
    {
        /// <summary>Runs the action on each item.</summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }

        /// <summary>Converts a number to T; a nullable T takes the converted value.</summary>
        public static T ChangeType<T>(this IConvertible value) =>
            (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T))!;
    }
}
