/*
 * Common base for the physical kinds; it adds nothing to Resource.
 */
namespace RackPeek.Domain.Resources.Hardware;

public abstract class Hardware : Resource
{
}
