
/*
 * Access point hardware: kind AccessPoint with an optional model.
 */
namespace RackPeek.Domain.Resources.AccessPoints;

public class AccessPoint : Hardware.Hardware
{
    public AccessPoint() => Kind = "AccessPoint";

    public string? Model { get; set; }
}
