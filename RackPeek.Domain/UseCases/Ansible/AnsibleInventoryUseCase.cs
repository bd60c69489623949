using System.Text;
using System.Text.RegularExpressions;
using RackPeek.Domain.Persistence;
using RackPeek.Domain.Resources;

namespace RackPeek.Domain.UseCases.Ansible;

public class AnsibleInventoryOptions
{
    /// <summary>Only resources carrying one of these tags (ignoring case); empty means all.</summary>
    public IReadOnlyList<string> IncludeTags { get; set; } = [];
}

public class AnsibleInventoryResult
{
    public string InventoryText { get; set; } = string.Empty;
    public List<string> Warnings { get; set; } = [];
}

/// <summary>
/// An INI inventory of the systems and services with an IP: a [tag] section per tag (hosts without
/// a tag under [ungrouped]), each host line with ansible_host from the IP and the resource's
/// ansible_* labels as host variables (an ansible_host label wins over the IP).
/// </summary>
public partial class AnsibleInventoryUseCase(IResourceCollection resources)
{
    public async Task<AnsibleInventoryResult> ExecuteAsync(AnsibleInventoryOptions options)
    {
        var result = new AnsibleInventoryResult();
        var groups = new SortedDictionary<string, List<string>>(StringComparer.Ordinal);

        foreach (var (resource, ip) in await ExportTargets.SelectAsync(resources, options.IncludeTags, result.Warnings))
        {
            var line = HostLine(resource, ip);
            var names = resource.Tags.Where(t => !string.IsNullOrWhiteSpace(t)).Select(GroupName).Distinct().ToList();
            if (names.Count == 0) names.Add("ungrouped");
            foreach (var name in names)
            {
                if (!groups.TryGetValue(name, out var hosts)) groups[name] = hosts = [];
                hosts.Add(line);
            }
        }

        var text = new StringBuilder();
        foreach (var (name, hosts) in groups)
        {
            if (text.Length > 0) text.AppendLine();
            text.AppendLine($"[{name}]");
            foreach (var host in hosts) text.AppendLine(host);
        }

        result.InventoryText = text.ToString();
        return result;
    }

    private static string HostLine(Resource resource, string ip)
    {
        var variables = resource.Labels
            .Where(l => l.Key.StartsWith("ansible_", StringComparison.Ordinal) && !string.IsNullOrWhiteSpace(l.Value))
            .ToDictionary(l => l.Key, l => l.Value.Trim());
        variables.TryAdd("ansible_host", ip);

        return resource.Name + string.Concat(variables
            .OrderBy(v => v.Key != "ansible_host")
            .ThenBy(v => v.Key, StringComparer.Ordinal)
            .Select(v => $" {v.Key}={Quote(v.Value)}"));
    }

    /// <summary>Ansible group names are letters, digits and underscores.</summary>
    private static string GroupName(string tag) => InvalidGroupChars().Replace(tag.Trim(), "_");

    private static string Quote(string value) =>
        value.Any(c => char.IsWhiteSpace(c) || c is '"' or '\'' or '#' or '=')
            ? "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\""
            : value;

    [GeneratedRegex("[^A-Za-z0-9_]")]
    private static partial Regex InvalidGroupChars();
}
