/*
 * Passes the mouse event arguments given to HandleContextMenu straight to the parent's
 * OnContextMenu callback, around the content supplied in ChildContent.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace MelnoLia.Controls.Components;

public partial class ContextMenuZone : ComponentBase
{
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    public EventCallback<MouseEventArgs> OnContextMenu { get; set; }

    private async Task HandleContextMenu(MouseEventArgs args)
    {
        await OnContextMenu.InvokeAsync(args);
    }
}
