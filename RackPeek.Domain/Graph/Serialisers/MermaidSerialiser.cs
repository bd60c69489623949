using System.Text;

namespace RackPeek.Domain.Graph.Serialisers;

/// <summary>
/// Mermaid flowchart source of a graph. Node ids become n0, n1, ... and every label is quoted, so
/// any resource name renders; systems are drawn rounded, services as stadiums, hardware as boxes.
/// </summary>
public class MermaidSerialiser
{
    private static readonly string[] Directions = ["TB", "TD", "BT", "LR", "RL"];

    /// <param name="direction">TB, TD, BT, LR or RL.</param>
    public string Serialise(ResourceGraph graph, string direction)
    {
        if (!Directions.Contains(direction, StringComparer.OrdinalIgnoreCase))
            throw new ArgumentException($"'{direction}' is not a flowchart direction.", nameof(direction));

        var text = new StringBuilder().AppendLine($"flowchart {direction.ToUpperInvariant()}");
        var ids = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        foreach (var node in graph.Nodes)
        {
            if (ids.ContainsKey(node.Id)) continue;
            var id = ids[node.Id] = $"n{ids.Count}";
            var label = Quote(node.Label);
            text.Append("    ").Append(id).AppendLine(node.Kind switch
            {
                "System" => $"({label})",
                "Service" => $"([{label}])",
                _ => $"[{label}]"
            });
        }

        foreach (var edge in graph.Edges)
        {
            if (!ids.TryGetValue(edge.From, out var from) || !ids.TryGetValue(edge.To, out var to)) continue;
            text.Append("    ").Append(from).Append(" -->");
            if (!string.IsNullOrWhiteSpace(edge.Label)) text.Append('|').Append(Quote(edge.Label)).Append('|');
            text.Append(' ').AppendLine(to);
        }

        return text.ToString();
    }

    /// <summary>A quoted label; the characters that would end or break it become Mermaid entity codes.</summary>
    private static string Quote(string label) =>
        "\"" + label
            .Replace("\"", "#quot;")
            .Replace("<", "#lt;")
            .Replace(">", "#gt;")
            .Replace('\r', ' ')
            .Replace('\n', ' ') + "\"";
}
