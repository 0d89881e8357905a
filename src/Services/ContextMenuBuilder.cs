/*
 * Collects Radzen context menu items through chained calls. An item with empty text stands for a
 * separator, and Separator adds one only after an item with text, so separators never lead or
 * repeat.
 */
using Radzen;

namespace MelnoLia.Controls.Services;

public class ContextMenuBuilder
{
    private readonly List<ContextMenuItem> _items = new();

    public ContextMenuBuilder Add(string text, string icon, object? value, bool visible = true, bool disabled = false)
    {
        if (!visible) return this;
        _items.Add(new ContextMenuItem() { Text = text, Icon = icon, Value = value, Disabled = disabled });
        return this;
    }

    public ContextMenuBuilder AddIf(bool condition, string text, string icon, object? value, bool disabled = false)
    {
        if (!condition) return this;
        return Add(text, icon, value, disabled: disabled);
    }

    public ContextMenuBuilder Separator()
    {
        if (_items.Count > 0 && !string.IsNullOrEmpty(_items[_items.Count - 1].Text))
        {
            _items.Add(new ContextMenuItem() { Text = string.Empty });
        }
        return this;
    }

    public List<ContextMenuItem> Build()
    {
        // Trailing separators are dropped, and the builder's own list is returned, so later calls
        // on the builder change it too.
        while (_items.Count > 0 && string.IsNullOrEmpty(_items[_items.Count - 1].Text))
            _items.RemoveAt(_items.Count - 1);
        return _items;
    }
}
