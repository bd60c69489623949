
/*
 * Hardware resource of Kind "Ups" with optional Model and Va values.
 */
namespace RackPeek.Domain.Resources.UpsUnits;

public class Ups : Hardware.Hardware
{
    public Ups() => Kind = "Ups";

    public string? Model { get; set; }
    public int? Va { get; set; }
}
