using System.Net;
using System.Text;
using RackPeek.Domain.Persistence;

namespace RackPeek.Domain.UseCases.Hosts;

public class HostsExportOptions
{
    /// <summary>Only resources carrying one of these tags (ignoring case); empty means all.</summary>
    public IReadOnlyList<string> IncludeTags { get; set; } = [];
    /// <summary>When set, each line also gets name.suffix.</summary>
    public string? DomainSuffix { get; set; }
    /// <summary>Starts the text with the 127.0.0.1 and ::1 localhost lines.</summary>
    public bool IncludeLocalhostDefaults { get; set; }
}

public class HostsExportResult
{
    public string HostsText { get; set; } = string.Empty;
    public List<string> Warnings { get; set; } = [];
}

/// <summary>Hosts-file text: "ip name [name.suffix]" for each system and service with an IP.</summary>
public class HostsFileExportUseCase(IResourceCollection resources)
{
    public async Task<HostsExportResult> ExecuteAsync(HostsExportOptions options)
    {
        var result = new HostsExportResult();
        var suffix = options.DomainSuffix?.Trim().Trim('.');
        var text = new StringBuilder();

        if (options.IncludeLocalhostDefaults)
        {
            text.AppendLine("127.0.0.1 localhost");
            text.AppendLine("::1 localhost");
        }

        foreach (var (resource, ip) in await ExportTargets.SelectAsync(resources, options.IncludeTags, result.Warnings))
        {
            if (!IPAddress.TryParse(ip, out _))
            {
                result.Warnings.Add($"{resource.Kind} '{resource.Name}': '{ip}' is not an IP address; skipped.");
                continue;
            }

            text.Append(ip).Append(' ').Append(resource.Name);
            if (!string.IsNullOrEmpty(suffix)) text.Append(' ').Append(resource.Name).Append('.').Append(suffix);
            text.AppendLine();
        }

        result.HostsText = text.ToString();
        return result;
    }
}
