using System.Text;
using RackPeek.Domain.Persistence;
using RackPeek.Domain.Resources;

namespace RackPeek.Domain.UseCases.SSH;

public class SshExportOptions
{
    /// <summary>Only resources carrying one of these tags (ignoring case); empty means all.</summary>
    public IReadOnlyList<string> IncludeTags { get; set; } = [];
    public string? DefaultUser { get; set; }
    public int? DefaultPort { get; set; }
    public string? DefaultIdentityFile { get; set; }
}

public class SshExportResult
{
    public string ConfigText { get; set; } = string.Empty;
    public List<string> Warnings { get; set; } = [];
}

/// <summary>
/// An ssh_config "Host" block per system and service with an IP. User, port and identity file come
/// from the labels ssh_user / ansible_user, ssh_port / ansible_port and ssh_identity_file, else
/// from the defaults; what has neither is left out.
/// </summary>
public class SshConfigExportUseCase(IResourceCollection resources)
{
    public async Task<SshExportResult> ExecuteAsync(SshExportOptions options)
    {
        var result = new SshExportResult();
        var text = new StringBuilder();

        var defaultPort = options.DefaultPort;
        if (defaultPort is not null && !ValidPort(defaultPort.Value))
        {
            result.Warnings.Add($"Default port {defaultPort} is not between 1 and 65535; no default port written.");
            defaultPort = null;
        }

        foreach (var (resource, ip) in await ExportTargets.SelectAsync(resources, options.IncludeTags, result.Warnings))
        {
            var user = Label(resource, "ssh_user", "ansible_user") ?? options.DefaultUser;
            var identityFile = Label(resource, "ssh_identity_file") ?? options.DefaultIdentityFile;
            var port = defaultPort;
            if (Label(resource, "ssh_port", "ansible_port") is { } portText)
            {
                if (int.TryParse(portText, out var labelPort) && ValidPort(labelPort)) port = labelPort;
                else result.Warnings.Add($"{resource.Kind} '{resource.Name}': port label '{portText}' is not a port; the default is used.");
            }

            if (text.Length > 0) text.AppendLine();
            text.AppendLine($"Host {resource.Name}");
            text.AppendLine($"    HostName {ip}");
            if (!string.IsNullOrWhiteSpace(user)) text.AppendLine($"    User {user.Trim()}");
            if (port is not null) text.AppendLine($"    Port {port}");
            if (!string.IsNullOrWhiteSpace(identityFile)) text.AppendLine($"    IdentityFile {identityFile.Trim()}");
        }

        result.ConfigText = text.ToString();
        return result;
    }

    private static bool ValidPort(int port) => port is > 0 and <= 65535;

    /// <summary>The first of the keys with a non-blank value.</summary>
    private static string? Label(Resource resource, params string[] keys) =>
        keys.Select(k => resource.Labels.GetValueOrDefault(k)?.Trim()).FirstOrDefault(v => !string.IsNullOrEmpty(v));
}
