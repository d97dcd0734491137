using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.AnalyticsDatatypes;
using Torritix.TechHub.Common;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Common.Constants;
using Torritix.TechHub.Common.Utilities.BaseClasses;
using Torritix.TechHub.Common.Utilities.Helpers;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Torritix.TechHub.Sdk.Common.Utilities.Extensions;

namespace Torritix.TechHub.Plugins;

/// <summary>
/// Numeric enumerable extensions class
/// </summary>
internal static class LocalExtension
{
    /// <summary>
    /// Counts values in range (lb, ub]
    /// </summary>
    /// <typeparam name="TValue">The type</typeparam>
    /// <param name="values">Enumerable of items</param>
    /// <param name="lb">Lower bound</param>
    /// <param name="ub">Upper bound</param>
    /// <returns>Count of values in range</returns>
    public static int CountInRangeLeft<TValue>(this IEnumerable<TValue> values, TValue lb, TValue ub) where TValue : IComparable<TValue>
    {
        // Lower bound is exclusive and upper bound inclusive, so adjacent ranges sharing a bound
        // never count a value twice.
        return values.Where(v => v.CompareTo(lb) > 0 && v.CompareTo(ub) <= 0).Count();
    }

    /// <summary>
    /// A converter from NumericalMeasureHelper.StatisticsResult to NumericalStatistics.
    /// Avoid code duplication for each type.
    /// </summary>
    /// <returns>NumericalStatistics</returns>
    public static NumericalStatistics ToNumericalStatistics<T>(this NumericalMeasureHelper.StatisticsResult<T> result)
    where T : struct, IComparable<T>, IConvertible, IEquatable<T>
    {
        return new NumericalStatistics
        {
            Maximum = result.Max.ChangeType<float?>(),
            Minimum = result.Min.ChangeType<float?>(),
            Average = result.Average.ChangeType<float?>(),
            StandardDeviation = result.StandardDeviation.ChangeType<float?>(),
        };
    }
}

/// <summary>
/// A data processor per location.
/// </summary>
internal class ThermalDataProcessor
{
    private readonly ThermalAnalysis _result = new();
    private List<int> _allTemperatures = [];

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="location">Temperature location</param>
    public ThermalDataProcessor(ThermalLocation location)
    {
        _result.Location = location;
    }

    /// <summary>
    /// Process the data into internal structure.
    /// </summary>
    /// <param name="therm">Thermal info data</param>
    public void Process(ThermalInfo therm)
    {
        // Only samples whose temperature has a value reach this call; the filter in
        // AnalyzeThermalData guarantees that, so the null-forgiving Value cannot throw for that
        // caller.
        _allTemperatures.Add(therm.TemperatureInCelsius!.Value);
    }

    /// <summary>
    /// Generate and return final analysis result.
    /// </summary>
    public ThermalAnalysis Value
    {
        get
        {
            // With no readings the result keeps only its location; all percentages and statistics
            // stay unset, which also avoids dividing by a zero count.
            if (!_allTemperatures.Any()) return _result;

            // Bands are half-open (lb, ub], so a reading of exactly 100 lands in the 90–100 band,
            // 90 in 80–90, and 30 in the ≤30 band; each reading is counted in exactly one band and
            // the nine percentages sum to 100. Example: readings 30, 45, 100, 101 give 25% each
            // for ≤30, 40–50, 90–100 and >100.
            _result.TemperatureInCelsiusGt100Percentage = (float)_allTemperatures.CountInRangeLeft(100, int.MaxValue) * 100 / _allTemperatures.Count();
            _result.TemperatureInCelsius90To100Percentage = (float)_allTemperatures.CountInRangeLeft(90, 100) * 100 / _allTemperatures.Count();
            _result.TemperatureInCelsius80To90Percentage = (float)_allTemperatures.CountInRangeLeft(80, 90) * 100 / _allTemperatures.Count();
            _result.TemperatureInCelsius70To80Percentage = (float)_allTemperatures.CountInRangeLeft(70, 80) * 100 / _allTemperatures.Count();
            _result.TemperatureInCelsius60To70Percentage = (float)_allTemperatures.CountInRangeLeft(60, 70) * 100 / _allTemperatures.Count();
            _result.TemperatureInCelsius50To60Percentage = (float)_allTemperatures.CountInRangeLeft(50, 60) * 100 / _allTemperatures.Count();
            _result.TemperatureInCelsius40To50Percentage = (float)_allTemperatures.CountInRangeLeft(40, 50) * 100 / _allTemperatures.Count();
            _result.TemperatureInCelsius30To40Percentage = (float)_allTemperatures.CountInRangeLeft(30, 40) * 100 / _allTemperatures.Count();
            _result.TemperatureInCelsiusLe30Percentage = (float)_allTemperatures.CountInRangeLeft(int.MinValue, 30) * 100 / _allTemperatures.Count();

            // Statistics are computed over every accepted reading, not per band.
            _result.TemperatureInCelsius = NumericalMeasureHelper.ComputeStatistics(_allTemperatures).ToNumericalStatistics();
            // LastOrDefault gives the reading added last, so "latest" depends on the order the
            // samples arrive in, not on their timestamps.
            _result.TemperatureInCelsius.Latest = _allTemperatures.LastOrDefault();
            return _result;
        }
    }
}

/// <summary>
/// Implements the active analysis of thermal data
/// </summary>
[DtpPlugin(Id, Name, Description)]
public class ThermalAnalyzer : BaseAnalyzerPlugin
{
    const string Id = "{6266cbdb-664f-43af-a543-77dde778ae1d}";
    const string Name = "Thermal Analyzer";
    const string LogId = "ThrmAnlz";
    const string Description = "Analyze the thermal data";

    /// <summary>
    /// Constructor for the plugin.
    /// </summary>
    /// <param name="agent">The hosting agent</param>
    public ThermalAnalyzer(IAgent agent) : base(LogId)
    {
    }

    [AnalysisDependencies]
    private record ThermalAnalysisConsumingData(
        IEnumerable<CollectionSample<ThermalInfo>> ThermalData);

    /// <summary>
    /// This method is a implementation for the analysis of thermal data.
    /// </summary>
    /// <param name="itemId">The item in question</param>
    /// <param name="fromTime">From when</param>
    /// <param name="toTime">Until when</param>
    /// <param name="dependencies">The dependent data for the analysis. It is a record consisting of the dependent data collection and their proper datatype.</param>
    /// <param name="ct">A cancellation token to indicate that the asynchronous analysis can be cancelled. Not in use in v2 release.</param>
    /// <returns>The thermal analysis per item</returns>
    /// <exception cref="ArgumentException">Thrown when the dependencies are null</exception>
    [AnalysisMethod]
    private List<AnalysisDatatypeItem<ThermalAnalysis>> AnalyzeThermalData(
        ItemId itemId, DateTimeOffset fromTime, DateTimeOffset toTime,
        ThermalAnalysisConsumingData dependencies, CancellationToken ct)
    {
        // The record itself is checked; a null ThermalData inside it is not.
        if (dependencies is null)
            throw new ArgumentException("dependencies: input data for analysis is null");

        Dictionary<ItemId, ThermalDataProcessor> thermalMap = new();

        // An "all" item id accepts samples from every item; otherwise only samples whose item id
        // equals the requested one pass.
        bool isAnyItem = itemId.IsAll;

        dependencies.ThermalData.Where(sample =>
        {
            // Both ends of the window are inclusive: a sample stamped exactly at fromTime or
            // toTime is kept. Samples without a temperature are dropped here before any
            // processing.
            if (isAnyItem || sample.ItemId == itemId)
                if (sample.Data.TemperatureInCelsius.HasValue)
                    if (sample.Timestamp >= fromTime)
                        return sample.Timestamp <= toTime;
            return false;
        }).ForEach(sample =>
        {
            if (!thermalMap.TryGetValue(sample.ItemId, out var processor))
                thermalMap.Add(sample.ItemId, processor = new ThermalDataProcessor(sample.Data.Location));
            processor.Process(sample.Data);
        });

        // One result per item that had at least one accepted sample; items with no samples in the
        // window produce no entry, and an empty list is returned when nothing matches.
        return thermalMap.Select(p => new AnalysisDatatypeItem<ThermalAnalysis>(p.Value.Value,
            p.Key, DateTime.UtcNow)).ToList();
    }
}
