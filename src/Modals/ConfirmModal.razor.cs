/*
 * Shows a confirm dialog only while IsOpen is true and renders nothing otherwise. The backdrop,
 * the ✕ button and Cancel all run Cancel, which only reports false through IsOpenChanged, so the
 * parent owns IsOpen and must pass the new value back for the dialog to disappear. Confirm reports
 * false first and then awaits OnConfirm. Every data-testid is built from BaseTestId, so several
 * dialogs on one page stay apart; the prefix "service-delete", for example, gives the confirm
 * button "service-delete-confirm-modal-confirm".
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Shared.Rcl.Modals;

/// <summary>
/// Asks to confirm an action: the title, the ChildContent as the question, Cancel and a confirm
/// button styled by ConfirmClass. Confirming closes the dialog and then raises OnConfirm.
/// </summary>
public class ConfirmModal : ComponentBase
{
    /// <summary>
    /// The component never sets this itself: closing only raises IsOpenChanged, and the dialog
    /// stays on screen until the parent passes false back.
    /// </summary>
    [Parameter] public bool IsOpen { get; set; }
    [Parameter] public EventCallback<bool> IsOpenChanged { get; set; }

    [Parameter] public string? Title { get; set; } = "Confirm";
    [Parameter] public string? ConfirmText { get; set; } = "Confirm";
    /// <summary>
    /// These classes are appended after the fixed button classes at the confirm button. The text
    /// stays black, so the value mainly sets the background and hover colours.
    /// </summary>
    [Parameter] public string? ConfirmClass { get; set; } = "bg-emerald-600 hover:bg-emerald-500";
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public EventCallback OnConfirm { get; set; }
    [Parameter] public string? TestIdPrefix { get; set; }

    /// <summary>
    /// A blank or whitespace prefix gives "confirm-modal", and "service-delete" gives
    /// "service-delete-confirm-modal". Every element's id is this value plus a suffix such as
    /// "-backdrop" or "-confirm".
    /// </summary>
    private string BaseTestId =>
        string.IsNullOrWhiteSpace(TestIdPrefix)
            ? "confirm-modal"
            : $"{TestIdPrefix}-confirm-modal";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Returning before any element is opened leaves an empty tree, so while the dialog is
        // closed neither the overlay nor ChildContent is in the DOM.
        if (!IsOpen)
            return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fixed inset-0 z-50 flex items-center justify-center");
        builder.AddAttribute(2, "data-testid", BaseTestId);

        // The backdrop is a sibling of the container, not its parent, so clicks inside the dialog
        // never bubble to this handler. Only a click outside the dialog cancels.
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "absolute inset-0 bg-black/70");
        builder.AddAttribute(5, "data-testid", $"{BaseTestId}-backdrop");
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.CloseElement();

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "relative bg-zinc-900 border border-zinc-800 rounded w-full max-w-md p-4");
        builder.AddAttribute(9, "data-testid", $"{BaseTestId}-container");

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "flex justify-between items-center mb-3");
        builder.AddAttribute(12, "data-testid", $"{BaseTestId}-header");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "text-zinc-100 text-sm font-medium");
        builder.AddAttribute(15, "data-testid", $"{BaseTestId}-title");
        builder.AddContent(16, Title);
        builder.CloseElement();
        builder.OpenElement(17, "button");
        builder.AddAttribute(18, "class", "text-zinc-400 hover:text-zinc-200");
        builder.AddAttribute(19, "data-testid", $"{BaseTestId}-close");
        builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddContent(21, "✕");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "text-sm text-zinc-300");
        builder.AddAttribute(24, "data-testid", $"{BaseTestId}-body");
        // A null ChildContent adds nothing, which leaves the body div empty.
        builder.AddContent(25, ChildContent);
        builder.CloseElement();

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "flex justify-end gap-2 mt-5");
        builder.AddAttribute(28, "data-testid", $"{BaseTestId}-actions");

        builder.OpenElement(29, "button");
        builder.AddAttribute(30, "type", "button");
        builder.AddAttribute(31, "class", "px-3 py-1 rounded border border-zinc-700 text-zinc-300 hover:bg-zinc-800");
        builder.AddAttribute(32, "data-testid", $"{BaseTestId}-cancel");
        builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddContent(34, "Cancel");
        builder.CloseElement();

        builder.OpenElement(35, "button");
        builder.AddAttribute(36, "type", "button");
        builder.AddAttribute(37, "class", $"px-3 py-1 rounded text-black {ConfirmClass}");
        builder.AddAttribute(38, "data-testid", $"{BaseTestId}-confirm");
        builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Confirm));
        builder.AddContent(40, ConfirmText);
        builder.CloseElement();

        // These three calls close, in order, the actions row, the container and the outer overlay,
        // reversing the order in which they were opened.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private async Task Confirm()
    {
        // Closed first: the action may remove the component that shows this dialog.
        await IsOpenChanged.InvokeAsync(false);
        // This runs only after the parent's IsOpenChanged handler has finished. If that handler
        // throws, OnConfirm is not raised.
        await OnConfirm.InvokeAsync();
    }

    /// <summary>
    /// Cancel never raises OnConfirm. It only asks the parent to close the dialog.
    /// </summary>
    private async Task Cancel() => await IsOpenChanged.InvokeAsync(false);
}
