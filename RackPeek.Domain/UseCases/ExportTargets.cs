using RackPeek.Domain.Persistence;
using RackPeek.Domain.Resources;
using RackPeek.Domain.Resources.Services;
using RackPeek.Domain.Resources.SystemResources;

namespace RackPeek.Domain.UseCases;

/// <summary>
/// What the hosts, SSH and Ansible exports write: the systems and services with an IP (a system's
/// Ip, a service's Network.Ip), only those carrying one of the tags when tags are given. Each one
/// left out for a fault gets a warning saying why.
/// </summary>
internal static class ExportTargets
{
    public static async Task<List<(Resource Resource, string Ip)>> SelectAsync(
        IResourceCollection resources, IEnumerable<string>? includeTags, List<string> warnings)
    {
        var tags = (includeTags ?? [])
            .Where(t => !string.IsNullOrWhiteSpace(t))
            .Select(t => t.Trim())
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        var targets = new List<(Resource, string)>();
        foreach (var resource in await resources.GetAllOfTypeAsync<Resource>())
        {
            string? ip;
            if (resource is SystemResource system) ip = system.Ip;
            else if (resource is Service service) ip = service.Network?.Ip;
            else continue;

            if (tags.Count > 0 && !resource.Tags.Any(tags.Contains)) continue;

            if (string.IsNullOrWhiteSpace(ip))
                warnings.Add($"{resource.Kind} '{resource.Name}' has no IP address; skipped.");
            else if (resource.Name.Any(char.IsWhiteSpace))
                warnings.Add($"{resource.Kind} '{resource.Name}' has whitespace in its name, which is not a valid host name; skipped.");
            else
                targets.Add((resource, ip.Trim()));
        }

        if (targets.Count == 0)
            warnings.Add(tags.Count > 0
                ? "No resource with an IP address carries any of the given tags."
                : "No resource has an IP address.");
        return targets;
    }
}
