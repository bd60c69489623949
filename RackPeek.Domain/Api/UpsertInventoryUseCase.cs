using System.ComponentModel.DataAnnotations;
using RackPeek.Domain.Persistence;
using RackPeek.Domain.Persistence.Yaml;
using RackPeek.Domain.Resources;
using RackPeek.Domain.Resources.Connections;
using YamlDotNet.RepresentationModel;
using YamlDotNet.Serialization;

namespace RackPeek.Domain.Api;

public class ImportYamlRequest
{
    /// <summary>A config.yaml document: resources: and, optionally, connections:.</summary>
    public string Yaml { get; set; } = string.Empty;
    public MergeMode Mode { get; set; } = MergeMode.Merge;
    /// <summary>Computes the result without changing anything.</summary>
    public bool DryRun { get; set; }
}

public class ImportYamlResult
{
    public List<string> Added { get; set; } = [];
    public List<string> Updated { get; set; } = [];
    public List<string> Replaced { get; set; } = [];
    /// <summary>The YAML of each changed resource before the import, by name ignoring case.</summary>
    public Dictionary<string, string> OldYaml { get; set; } = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>The YAML of each added or changed resource after the import, by name ignoring case.</summary>
    public Dictionary<string, string> NewYaml { get; set; } = new(StringComparer.OrdinalIgnoreCase);
}

/// <summary>
/// Imports YAML into the inventory. A resource not yet there is added; one that is (name ignoring
/// case) is merged (the imported keys overwrite, the others are kept) or replaced, by the mode.
/// Resources the import leaves out stay; imported connections are added, taking over their ports.
/// Resources the import does not change are not listed. Bad YAML throws YamlDotNet's exception; a
/// broken rule throws ValidationException.
/// </summary>
public class UpsertInventoryUseCase(IResourceCollection resources)
{
    public async Task<ImportYamlResult> ExecuteAsync(ImportYamlRequest request)
    {
        var deserializer = YamlSettings.CreateDeserializer();
        var serializer = YamlSettings.CreateSerializer();

        var root = deserializer.Deserialize<YamlRoot>(request.Yaml);
        var imported = root?.Resources ?? [];
        var importedConnections = root?.Connections?.Where(c => c is not null).ToList() ?? [];

        var nodes = request.Mode == MergeMode.Merge ? ResourceNodes(request.Yaml) : [];
        Validate(imported);

        var result = new ImportYamlResult();
        var inventory = (await resources.GetAllOfTypeAsync<Resource>()).ToList();

        for (var i = 0; i < imported.Count; i++)
        {
            var incoming = imported[i];
            if (incoming is null) continue;

            var index = inventory.FindIndex(r => string.Equals(r.Name, incoming.Name, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
            {
                inventory.Add(incoming);
                result.Added.Add(incoming.Name);
                result.NewYaml[incoming.Name] = serializer.Serialize(incoming);
                continue;
            }

            var existing = inventory[index];
            if (request.Mode == MergeMode.Merge)
            {
                if (!string.Equals(existing.Kind, incoming.Kind, StringComparison.OrdinalIgnoreCase))
                    throw new ValidationException(
                        $"'{incoming.Name}' is a {existing.Kind}; a merge cannot make it a {incoming.Kind}. Use Replace.");
                incoming = Merge(existing, nodes[i], serializer, deserializer);
            }

            var oldYaml = serializer.Serialize(existing);
            var newYaml = serializer.Serialize(incoming);
            if (oldYaml == newYaml) continue;

            inventory[index] = incoming;
            (request.Mode == MergeMode.Merge ? result.Updated : result.Replaced).Add(incoming.Name);
            result.OldYaml[incoming.Name] = oldYaml;
            result.NewYaml[incoming.Name] = newYaml;
        }

        var connections = (await resources.GetConnectionsAsync()).ToList();
        foreach (var connection in importedConnections)
        {
            connections.RemoveAll(c => Touches(c, connection.A) || Touches(c, connection.B));
            connections.Add(connection);
        }

        if (!request.DryRun)
            await resources.ReplaceAllAsync(inventory, connections);
        return result;
    }

    private static void Validate(List<Resource> imported)
    {
        if (imported.Any(r => r is not null && string.IsNullOrWhiteSpace(r.Name)))
            throw new ValidationException("Every imported resource needs a name.");

        var duplicate = imported
            .Where(r => r is not null)
            .GroupBy(r => r.Name, StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault(g => g.Count() > 1);
        if (duplicate is not null)
            throw new ValidationException($"Duplicate resource name in the import: '{duplicate.Key}'");
    }

    private static bool Touches(Connection connection, PortReference port) =>
        connection.A.SamePort(port) || connection.B.SamePort(port);

    /// <summary>The mapping node of each item of resources:, in order (null for a non-mapping item).</summary>
    private static List<YamlMappingNode?> ResourceNodes(string yaml)
    {
        var stream = new YamlStream();
        stream.Load(new StringReader(yaml));
        if (stream.Documents.Count == 0 || stream.Documents[0].RootNode is not YamlMappingNode root) return [];

        var list = root.Children
            .FirstOrDefault(c => c.Key is YamlScalarNode { Value: { } key } &&
                                 key.Equals("resources", StringComparison.OrdinalIgnoreCase))
            .Value as YamlSequenceNode;
        return list?.Children.Select(n => n as YamlMappingNode).ToList() ?? [];
    }

    /// <summary>The existing resource with the imported keys laid over it, nested mappings key by key.</summary>
    private static Resource Merge(Resource existing, YamlMappingNode? importedNode,
        ISerializer serializer, IDeserializer deserializer)
    {
        var stream = new YamlStream();
        stream.Load(new StringReader(serializer.Serialize(existing)));
        var merged = (YamlMappingNode)stream.Documents[0].RootNode;
        if (importedNode is not null) Overlay(merged, importedNode);

        var writer = new StringWriter();
        stream.Save(writer, assignAnchors: false);
        return deserializer.Deserialize<Resource>(writer.ToString());
    }

    private static void Overlay(YamlMappingNode target, YamlMappingNode source)
    {
        foreach (var (key, value) in source.Children)
        {
            var keyText = (key as YamlScalarNode)?.Value;
            var match = target.Children.Keys.FirstOrDefault(k =>
                k is YamlScalarNode s && string.Equals(s.Value, keyText, StringComparison.OrdinalIgnoreCase));

            if (match is not null && target.Children[match] is YamlMappingNode inner && value is YamlMappingNode incoming)
            {
                Overlay(inner, incoming);
                continue;
            }

            if (match is not null) target.Children.Remove(match);
            target.Children.Add(key, value);
        }
    }
}
