namespace RackPeek.Domain.Resources.Services;

/// <summary>Something served by a system. RunsOn names systems.</summary>
public class Service : Resource
{
    public Service() => Kind = "Service";

    public Network? Network { get; set; }
    public List<string> RunsOn { get; set; } = [];

    /// <summary>The URL if one is set, else "ip:port" (or the IP alone); empty without either.</summary>
    public string NetworkString()
    {
        if (!string.IsNullOrWhiteSpace(Network?.Url)) return Network.Url;
        if (string.IsNullOrWhiteSpace(Network?.Ip)) return string.Empty;
        return Network.Port is { } port ? $"{Network.Ip}:{port}" : Network.Ip;
    }
}

public class Network
{
    public string? Ip { get; set; }
    public int? Port { get; set; }
    public string? Protocol { get; set; }
    public string? Url { get; set; }
}
