/*
 * Holds the YAML configuration shared by loading, saving, importing and copying resources. The
 * deserializer chooses each resource's concrete class from its kind key through Kinds and matches
 * property names ignoring case. Both directions use camelCase names and the storage size
 * converter. The serializer leaves out nulls and empty collections. Copy round-trips a resource
 * through both.
 */
using RackPeek.Domain.Resources;
using RackPeek.Domain.Resources.AccessPoints;
using RackPeek.Domain.Resources.Desktops;
using RackPeek.Domain.Resources.Firewalls;
using RackPeek.Domain.Resources.Laptops;
using RackPeek.Domain.Resources.Routers;
using RackPeek.Domain.Resources.Servers;
using RackPeek.Domain.Resources.Services;
using RackPeek.Domain.Resources.Switches;
using RackPeek.Domain.Resources.SystemResources;
using RackPeek.Domain.Resources.UpsUnits;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace RackPeek.Domain.Persistence.Yaml;

/// <summary>
/// The YAML settings of config.yaml: the ones YamlFileComponent validates with, so a file the
/// YAML page accepts is a file the store loads.
/// </summary>
public static class YamlSettings
{
    /// <summary>
    /// Each kind value maps to the class that a resource item carrying that kind is read into; the
    /// discriminator receives a copy of this dictionary.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, Type> Kinds = new Dictionary<string, Type>
    {
        ["Server"] = typeof(Server),
        ["Switch"] = typeof(Switch),
        ["Firewall"] = typeof(Firewall),
        ["Router"] = typeof(Router),
        ["Desktop"] = typeof(Desktop),
        ["Laptop"] = typeof(Laptop),
        ["AccessPoint"] = typeof(AccessPoint),
        ["Ups"] = typeof(Ups),
        ["System"] = typeof(SystemResource),
        ["Service"] = typeof(Service)
    };

    /// <summary>
    /// Case-insensitive property matching lets keys such as "Name" and "name" bind to the same
    /// property.
    /// </summary>
    public static IDeserializer CreateDeserializer() =>
        new DeserializerBuilder()
            .WithNamingConvention(CamelCaseNamingConvention.Instance)
            .WithCaseInsensitivePropertyMatching()
            .WithTypeConverter(new StorageSizeYamlConverter())
            .WithTypeDiscriminatingNodeDeserializer(options =>
                options.AddKeyValueTypeDiscriminator<Resource>("kind", new Dictionary<string, Type>(Kinds)))
            .Build();

    /// <summary>
    /// Leaving out nulls and empty collections means a resource with a null list and one with an
    /// empty list serialize to the same text. The import's before-and-after comparison relies on
    /// this.
    /// </summary>
    public static ISerializer CreateSerializer() =>
        new SerializerBuilder()
            .WithNamingConvention(CamelCaseNamingConvention.Instance)
            .WithTypeConverter(new StorageSizeYamlConverter())
            .ConfigureDefaultValuesHandling(DefaultValuesHandling.OmitNull | DefaultValuesHandling.OmitEmptyCollections)
            .Build();

    /// <summary>A deep copy through YAML, as the store would write and read it.</summary>
    public static T Copy<T>(T resource) where T : Resource
    {
        // Wrapping the resource in a YamlRoot makes it deserialize as a Resource through the kind
        // discriminator; the cast then recovers the concrete type.
        var yaml = CreateSerializer().Serialize(new YamlRoot { Resources = [resource] });
        return (T)CreateDeserializer().Deserialize<YamlRoot>(yaml).Resources![0];
    }
}
