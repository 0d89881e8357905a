/*
 * Opens a Radzen context menu at the mouse event and passes a clicked item's value, converted to
 * text, to the caller's async action; an empty item list opens nothing.
 */
using Microsoft.AspNetCore.Components.Web;
using Radzen;

namespace MelnoLia.Controls.Services;

public class SilverContextMenu
{
    private readonly ContextMenuService _contextMenuService;

    public SilverContextMenu(ContextMenuService contextMenuService)
    {
        _contextMenuService = contextMenuService;
    }

    public void Show(MouseEventArgs args, List<ContextMenuItem> items, Func<string, Task> onAction)
    {
        if (items.Count == 0) return;

        _contextMenuService.Open(args, items, async (menuItem) =>
        {
            // Every click closes the menu, but a value that is null or converts to empty text runs
            // no action.
            _contextMenuService.Close();
            var value = menuItem.Value?.ToString();
            if (!string.IsNullOrEmpty(value))
            {
                await onAction(value);
            }
        });
    }

    public void Show(MouseEventArgs args, ContextMenuBuilder builder, Func<string, Task> onAction)
    {
        Show(args, builder.Build(), onAction);
    }

    public void Close()
    {
        _contextMenuService.Close();
    }
}
