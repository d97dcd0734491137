// The example host: it does the host agent's part, which can't be had here. It finds the plug-ins,
// creates them with an agent and calls their analysis, as the host does, by reflection.
using System.Reflection;
using Torritix.Client.Framework.Interfaces;
using Torritix.TechHub.AnalyticsDatatypes;
using Torritix.TechHub.Common.Attributes;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common.Identifiers;

namespace Example;

public static class Host
{
    const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    class Agent : IAgent
    {
    }

    /// <summary>Creates each [DtpPlugin] class of the plug-in's assembly with an agent.</summary>
    public static List<(DtpPluginAttribute Info, object Plugin)> Load() =>
        Assembly.Load("ThermalAnalyzer").GetTypes()
            .Where(type => type.IsDefined(typeof(DtpPluginAttribute)))
            .Select(type => (type.GetCustomAttribute<DtpPluginAttribute>()!, Activator.CreateInstance(type, new Agent())!))
            .ToList();

    /// <summary>Calls the plug-in's [AnalysisMethod] with its [AnalysisDependencies] record made from the samples (null: no record).</summary>
    public static List<AnalysisDatatypeItem<ThermalAnalysis>> Analyze(object plugin, ItemId itemId,
        DateTimeOffset fromTime, DateTimeOffset toTime, IEnumerable<CollectionSample<ThermalInfo>>? samples)
    {
        var type = plugin.GetType();
        var method = type.GetMethods(Members).Single(m => m.IsDefined(typeof(AnalysisMethodAttribute)));
        var record = samples is null ? null : Activator.CreateInstance(
            type.GetNestedTypes(BindingFlags.NonPublic | BindingFlags.Public).Single(t => t.IsDefined(typeof(AnalysisDependenciesAttribute))),
            samples);
        return (List<AnalysisDatatypeItem<ThermalAnalysis>>)method.Invoke(plugin, BindingFlags.DoNotWrapExceptions, null,
            [itemId, fromTime, toTime, record, CancellationToken.None], null)!;
    }
}
