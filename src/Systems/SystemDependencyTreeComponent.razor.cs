/*
 * Declares the component's single input, the tree to draw, and a helper that turns a service's
 * endpoint into null when it is blank.
 */
using Microsoft.AspNetCore.Components;
using RackPeek.Domain.Resources;
using RackPeek.Domain.Resources.Hardware;
using RackPeek.Domain.Resources.Services;
using RackPeek.Domain.Resources.SystemResources;

namespace Shared.Rcl.Systems;

public partial class SystemDependencyTreeComponent
{
    /// <summary>
    /// EditorRequired only raises a design-time warning when the parameter is omitted; default!
    /// does not stop a null value, which the render checks for.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public SystemDependencyTree Tree { get; set; } = default!;
    
    private static string? BuildServiceSubtitle(Service service)
    {
        string endpoint = service.NetworkString();
        
        return string.IsNullOrWhiteSpace(endpoint)
            ? null
            : endpoint;
    }
}
