/*
 * Checks the thermal analyzer plug-in through the example host. Each test builds GPU samples at
 * minute offsets from one start time, runs the analysis over a minute window and asserts on the
 * per-item results. The plug-in is loaded once and shared by all tests.
 */
using Example;
using Torritix.TechHub.AnalyticsDatatypes;
using Torritix.TechHub.Common.Constants;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common.Identifiers;
using Xunit;

namespace ThermalAnalyzer.Tests;

public class ThermalAnalyzerTests
{
    /// <summary>
    /// Single() fails the whole class unless the assembly holds exactly one [DtpPlugin] class.
    /// </summary>
    static readonly object Plugin = Host.Load().Single().Plugin;
    static readonly DateTimeOffset T0 = new(2026, 12, 1, 10, 0, 0, TimeSpan.Zero);

    static CollectionSample<ThermalInfo> Sample(string item, int minute, int? temperature) =>
        new(new ItemId(item), T0.AddMinutes(minute), new ThermalInfo(ThermalLocation.Gpu, temperature));

    static List<AnalysisDatatypeItem<ThermalAnalysis>> Analyze(ItemId itemId, int fromMinute, int toMinute,
        params CollectionSample<ThermalInfo>[] samples) =>
        Host.Analyze(Plugin, itemId, T0.AddMinutes(fromMinute), T0.AddMinutes(toMinute), samples);

    [Fact]
    public void AnalysisGivesBandPercentagesAndStatistics()
    {
        // The null reading is left out of the counts, so the four valued samples make each band
        // 25%.
        var result = Analyze(new ItemId("a"), 0, 10,
            Sample("a", 1, 30), Sample("a", 2, 45), Sample("a", 3, null), Sample("a", 4, 100), Sample("a", 5, 101)).Single();

        var a = result.Value;
        Assert.Equal(new ItemId("a"), result.ItemId);
        Assert.Equal(ThermalLocation.Gpu, a.Location);
        // Bands run from Le30 up: 30 lands in Le30, 45 in 40To50, 100 in 90To100 and 101 in Gt100.
        Assert.Equal([25, 0, 25, 0, 0, 0, 0, 25, 25], new[]
        {
            a.TemperatureInCelsiusLe30Percentage, a.TemperatureInCelsius30To40Percentage,
            a.TemperatureInCelsius40To50Percentage, a.TemperatureInCelsius50To60Percentage,
            a.TemperatureInCelsius60To70Percentage, a.TemperatureInCelsius70To80Percentage,
            a.TemperatureInCelsius80To90Percentage, a.TemperatureInCelsius90To100Percentage,
            a.TemperatureInCelsiusGt100Percentage,
        });
        var stats = a.TemperatureInCelsius!;
        // The average is (30+45+100+101)/4 = 69, and Latest is the last sample's 101.
        Assert.Equal((30, 101, 69, 101), (stats.Minimum, stats.Maximum, stats.Average, stats.Latest));
        // Population deviation: squared offsets 1521+576+961+1024 = 4082, divided by 4 gives
        // 1020.5, whose root is about 31.945.
        Assert.Equal(31.945, stats.StandardDeviation!.Value, 0.001);
    }

    [Fact]
    public void SamplesAreFilteredByItemAndInclusiveWindow()
    {
        CollectionSample<ThermalInfo>[] samples =
            [Sample("a", -1, 20), Sample("a", 0, 40), Sample("b", 5, 80), Sample("a", 10, 50), Sample("a", 11, 90)];

        // Minutes 0 and 10 count but -1 and 11 don't, and item b is dropped, which leaves 40 and
        // 50.
        var stats = Analyze(new ItemId("a"), 0, 10, samples).Single().Value.TemperatureInCelsius!;
        Assert.Equal((40, 50), (stats.Minimum, stats.Maximum));
        // The results are sorted first, so their order is not asserted.
        Assert.Equal(["a", "b"], Analyze(ItemId.All, 0, 10, samples).Select(r => r.ItemId.Value).Order());
        Assert.Empty(Analyze(ItemId.All, 20, 30, samples));
    }

    /// <summary>
    /// Null samples reach the plug-in as a null dependencies record.
    /// </summary>
    [Fact]
    public void NullDependenciesThrowArgumentException() =>
        Assert.Throws<ArgumentException>(() => Host.Analyze(Plugin, ItemId.All, T0, T0, null));
}
