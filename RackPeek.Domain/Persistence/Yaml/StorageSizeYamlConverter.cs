/*
 * Converts YAML scalars to and from sizes in gigabytes for double and nullable double properties.
 * Reading strips an optional unit suffix and multiplies by its factor: "512MB" gives 512 × 1/1024
 * = 0.5, and "2TB" gives 2048. Writing emits the number in invariant culture, or a plain null.
 */
using System.Globalization;
using YamlDotNet.Core;
using YamlDotNet.Core.Events;
using YamlDotNet.Serialization;

namespace RackPeek.Domain.Persistence.Yaml;

/// <summary>
/// Reads a size in GB from a plain number or a number with a unit ("512MB", "32 GB", "2TB");
/// writes it back as a plain number of GB.
/// </summary>
public class StorageSizeYamlConverter : IYamlTypeConverter
{
    /// <summary>
    /// Decimal and binary units share a factor: TB and TiB both mean 1024 GB. The single letters T,
    /// G and M are accepted too. The first matching suffix wins.
    /// </summary>
    private static readonly (string Unit, double Factor)[] Units =
    [
        ("TIB", 1024), ("TB", 1024), ("GIB", 1), ("GB", 1), ("MIB", 1 / 1024d), ("MB", 1 / 1024d), ("T", 1024), ("G", 1), ("M", 1 / 1024d)
    ];

    public bool Accepts(Type type) => type == typeof(double) || type == typeof(double?);

    public object? ReadYaml(IParser parser, Type type, ObjectDeserializer rootDeserializer)
    {
        var scalar = parser.Consume<Scalar>();
        var text = scalar.Value.Trim();

        // A blank value, "~" or "null" means no value: null for a nullable property, an error for
        // a required one.
        if (text.Length == 0 || text is "~" or "null")
        {
            if (type == typeof(double?)) return null;
            throw new YamlException(scalar.Start, scalar.End, "A size is required.");
        }

        var factor = 1d;
        foreach (var (unit, unitFactor) in Units)
        {
            if (!text.EndsWith(unit, StringComparison.OrdinalIgnoreCase)) continue;
            factor = unitFactor;
            // Removes the unit and any space before it, so "32 GB" parses as 32.
            text = text[..^unit.Length].Trim();
            break;
        }

        // Invariant culture means "1.5" always uses a dot as the decimal separator.
        // NumberStyles.Float also accepts a sign and an exponent.
        if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
            throw new YamlException(scalar.Start, scalar.End, $"'{scalar.Value}' is not a size.");

        return value * factor;
    }

    public void WriteYaml(IEmitter emitter, object? value, Type type, ObjectSerializer serializer)
    {
        // A missing value is written as an untagged plain scalar so that it reads back as a YAML
        // null, not as a string.
        emitter.Emit(value is double size
            ? new Scalar(size.ToString(CultureInfo.InvariantCulture))
            : new Scalar(null, null, "null", ScalarStyle.Plain, true, false));
    }
}
