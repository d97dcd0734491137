// The start of the plug-in: reads samples from a CSV file and, through the example host, prints
// each plug-in and its analysis as JSON.
// Usage: samples.csv [item|*] [from] [to]
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using Example;
using Torritix.TechHub.Common.Constants;
using Torritix.TechHub.Datatypes;
using Torritix.TechHub.Sdk.Common.Identifiers;

var samples = File.ReadLines(args[0]).Skip(1).Select(line => line.Split(',')).Select(f =>
    new CollectionSample<ThermalInfo>(new ItemId(f[0]), DateTimeOffset.Parse(f[1], CultureInfo.InvariantCulture),
        new ThermalInfo(Enum.Parse<ThermalLocation>(f[2]), f[3] == "" ? null : int.Parse(f[3])))).ToList();
var itemId = args.Length > 1 && args[1] != "*" ? new ItemId(args[1]) : ItemId.All;
var fromTime = args.Length > 2 ? DateTimeOffset.Parse(args[2], CultureInfo.InvariantCulture) : DateTimeOffset.MinValue;
var toTime = args.Length > 3 ? DateTimeOffset.Parse(args[3], CultureInfo.InvariantCulture) : DateTimeOffset.MaxValue;
var json = new JsonSerializerOptions { WriteIndented = true, Converters = { new JsonStringEnumConverter() } };

foreach (var (info, plugin) in Host.Load())
{
    Console.WriteLine($"{info.Name} {info.Id}: {info.Description}");
    Console.WriteLine(JsonSerializer.Serialize(Host.Analyze(plugin, itemId, fromTime, toTime, samples), json));
}
