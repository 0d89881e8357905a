/*
 * Holds a sort key and direction for a list of items and reports every change to the parent
 * through OnSortChanged. The handlers only report the chosen key and direction; they do not
 * reorder Items themselves. The first sort option becomes the default key.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MelnoLia.Controls.Models;
using MelnoLia.Controls.Resources;

namespace MelnoLia.Controls.Components;

public partial class SsAdaptiveList<TItem> : ComponentBase
{
    [Inject] private IStringLocalizer<SsStrings> L { get; set; } = null!;

    [Parameter] public IEnumerable<TItem>?                        Items { get; set; }
    [Parameter] public RenderFragment<IEnumerable<TItem>>?        GridView { get; set; }
    [Parameter] public RenderFragment<TItem>?                     CardTemplate { get; set; }
    [Parameter] public List<SsSortOption>?                        SortOptions { get; set; }
    [Parameter] public EventCallback<SsSortChangedArgs>           OnSortChanged { get; set; }
    [Parameter] public string?                                    EmptyMessage { get; set; }
    [Parameter] public string                                     EmptyIcon { get; set; } = "inbox";
    [Parameter] public bool                                       IsLoading { get; set; }

    private string _sortBy = "";
    private bool   _sortAscending = true;

    protected override void OnParametersSet()
    {
        // Runs on every parameter update but only fills the key while it is empty, so a user's
        // choice is not overwritten when the parent re-renders.
        if (string.IsNullOrEmpty(_sortBy) && SortOptions is { Count: > 0 })
        {
            _sortBy = SortOptions[0].Value;
        }
    }

    private async Task HandleSortChange(ChangeEventArgs e)
    {
        // A null value becomes an empty key, which lets the next parameter update restore the
        // first option.
        _sortBy = e.Value?.ToString() ?? "";
        await OnSortChanged.InvokeAsync(new SsSortChangedArgs { SortBy = _sortBy, Ascending = _sortAscending });
    }

    private async Task ToggleSortDirection()
    {
        // Flips only the direction and keeps the current key, so the callback always carries the
        // full sort state.
        _sortAscending = !_sortAscending;
        await OnSortChanged.InvokeAsync(new SsSortChangedArgs { SortBy = _sortBy, Ascending = _sortAscending });
    }
}
