using RackPeek.Domain.Resources;
using RackPeek.Domain.Resources.Services;
using RackPeek.Domain.Resources.SystemResources;

namespace Shared.Rcl.Services;

/// <summary>One search hit: the resource, the field that matched and its value, and the resource's page.</summary>
public record SearchResult(string Name, string Kind, string MatchedField, string MatchedValue, string Url);

/// <summary>
/// Finds resources whose name, tags, label keys or values, or IP contain the query, ignoring case.
/// Name matches come first (exact, then prefix, then contains), then tag, label and IP matches,
/// by name within each rank; each resource appears once, under its best match.
/// </summary>
public static class GlobalSearchService
{
    public static IReadOnlyList<SearchResult> Search(IEnumerable<Resource> resources, string? query, int max)
    {
        var q = query?.Trim();
        if (string.IsNullOrEmpty(q) || max <= 0) return [];

        return resources
            .Select(r => Match(r, q))
            .Where(m => m is not null)
            .Select(m => m!.Value)
            .OrderBy(m => m.Rank)
            .ThenBy(m => m.Result.Name, StringComparer.OrdinalIgnoreCase)
            .Take(max)
            .Select(m => m.Result)
            .ToList();
    }

    private static (int Rank, SearchResult Result)? Match(Resource resource, string q)
    {
        SearchResult Hit(string field, string value) =>
            new(resource.Name, resource.Kind, field, value, Url(resource));

        if (resource.Name.Equals(q, StringComparison.OrdinalIgnoreCase)) return (0, Hit("name", resource.Name));
        if (resource.Name.StartsWith(q, StringComparison.OrdinalIgnoreCase)) return (1, Hit("name", resource.Name));
        if (Contains(resource.Name, q)) return (2, Hit("name", resource.Name));

        if (resource.Tags.FirstOrDefault(t => Contains(t, q)) is { } tag) return (3, Hit("tag", tag));

        foreach (var (key, value) in resource.Labels)
            if (Contains(key, q) || Contains(value, q))
                return (4, Hit("label", $"{key}={value}"));

        var ip = resource switch
        {
            SystemResource system => system.Ip,
            Service service => service.Network?.Ip,
            _ => null
        };
        return Contains(ip, q) ? (5, Hit("ip", ip!)) : null;
    }

    private static bool Contains(string? text, string q) =>
        text?.Contains(q, StringComparison.OrdinalIgnoreCase) == true;

    /// <summary>The resource's page, routed by kind as TagPage does.</summary>
    private static string Url(Resource resource) => resource.Kind switch
    {
        "System" => $"resources/systems/{Uri.EscapeDataString(resource.Name)}",
        "Service" => $"resources/services/{Uri.EscapeDataString(resource.Name)}",
        _ => $"resources/hardware/{Uri.EscapeDataString(resource.Name)}"
    };
}
