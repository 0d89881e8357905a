/*
 * Shows TItem rows in a Radzen data grid whose columns come from ViewDefinitionCache and whose
 * saved views, stored per EntityKey, come from ViewPersistenceService. At startup it builds the
 * column list. When view management is on, it also loads the saved views and the default view,
 * then copies that view's visibility, order, width and page size onto the columns. LoadData takes
 * rows from DataSource, or from Data if there is no DataSource. It applies the grid's dynamic-LINQ
 * filter and sort, counts the matches, then pages them. Switching, saving and deleting views
 * update the view list, and on switch or delete of the current view, the visible column set.
 */
using System.Linq.Dynamic.Core;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using MelnoLia.Controls.Interfaces;
using MelnoLia.Controls.Models;
using MelnoLia.Controls.Services;

namespace MelnoLia.Controls.Components;

/// <summary>
/// Dynamic data list component with configurable columns and views
/// </summary>
public partial class DynamicList<TItem> : ComponentBase
{
    [Inject] private PluginRegistry PluginRegistry { get; set; } = default!;
    [Inject] private ViewPersistenceService ViewPersistence { get; set; } = default!;
    [Inject] private ViewDefinitionCache ViewCache { get; set; } = default!;

    [Parameter]
    public string? Title { get; set; }

    [Parameter]
    public IEnumerable<TItem>? Data { get; set; }

    [Parameter]
    public IDataSource<TItem>? DataSource { get; set; }

    [Parameter]
    public string EntityKey { get; set; } = typeof(TItem).Name;

    [Parameter]
    public DynamicListOptions Options { get; set; } = new();

    [Parameter]
    public RenderFragment? CustomColumns { get; set; }

    [Parameter]
    public EventCallback<TItem> OnRowSelected { get; set; }

    private RadzenDataGrid<TItem>? _grid;
    private List<ColumnDefinition> _allColumns = new();
    /// <summary>
    /// Rebuilt only by UpdateVisibleColumns as the visible subset of _allColumns, sorted by Order.
    /// </summary>
    private List<ColumnDefinition> _visibleColumns = new();
    private ViewDefinition? _currentView;
    private List<ViewDefinition> _availableViews = new();
    private IEnumerable<TItem>? _data;
    private int _totalCount;
    private bool _isLoading;
    private bool _settingsPanelVisible;
    /// <summary>
    /// Replaced by Options.DefaultPageSize at startup, then by the page size of any view applied.
    /// </summary>
    private int _pageSize = 25;

    protected override async Task OnInitializedAsync()
    {
        // Initialize columns
        _allColumns = ViewCache.GetOrCreateColumnDefinitions(typeof(TItem));
        _pageSize = Options.DefaultPageSize;

        // Load available views
        if (Options.EnableViewManagement)
        {
            _availableViews = await ViewPersistence.GetViewsAsync(EntityKey);
            _currentView = await ViewPersistence.GetDefaultViewAsync(EntityKey);
        }

        // Runs after the option page size is set, so a default view's page size wins. With no view
        // it only rebuilds the visible columns.
        ApplyViewToColumns();
        await base.OnInitializedAsync();
    }

    protected override async Task OnParametersSetAsync()
    {
        if (Data != null)
        {
            _data = Data;
            // A null Data leaves the previous rows and count in place.
            _totalCount = Data.Count();
        }

        await base.OnParametersSetAsync();
    }

    private async Task LoadData(LoadDataArgs args)
    {
        _isLoading = true;
        // Yielding hands control back to the caller with _isLoading already true, before the query
        // work starts.
        await Task.Yield();

        try
        {
            IQueryable<TItem> query;

            // DataSource takes priority when both it and Data are set.
            if (DataSource != null)
            {
                query = await DataSource.LoadAsync();
            }
            else if (Data != null)
            {
                query = Data.AsQueryable();
            }
            else
            {
                _data = Array.Empty<TItem>();
                _totalCount = 0;
                // The finally block still clears _isLoading on this early return.
                return;
            }

            // Apply filter
            if (!string.IsNullOrEmpty(args.Filter))
            {
                // Filter and OrderBy are strings parsed at runtime by System.Linq.Dynamic.Core,
                // such as an order of "Name desc".
                query = query.Where(args.Filter);
            }

            // Apply sorting
            if (!string.IsNullOrEmpty(args.OrderBy))
            {
                query = query.OrderBy(args.OrderBy);
            }

            // Get count before pagination
            _totalCount = query.Count();

            // Apply pagination
            if (args.Skip.HasValue)
            {
                query = query.Skip(args.Skip.Value);
            }
            if (args.Top.HasValue)
            {
                query = query.Take(args.Top.Value);
            }

            _data = query.ToList();
        }
        finally
        {
            _isLoading = false;
        }
    }

    private void ApplyViewToColumns()
    {
        if (_currentView != null)
        {
            foreach (var column in _allColumns)
            {
                // Columns are matched by property name. A column absent from the view keeps its
                // current settings.
                var viewColumn = _currentView.Columns.FirstOrDefault(c => 
                    c.PropertyName == column.PropertyName);

                if (viewColumn != null)
                {
                    column.Visible = viewColumn.Visible;
                    column.Order = viewColumn.Order;
                    column.Width = viewColumn.Width;
                }
            }

            _pageSize = _currentView.PageSize;
        }

        UpdateVisibleColumns();
    }

    private void UpdateVisibleColumns()
    {
        // Hidden columns are dropped. Because OrderBy is a stable sort, columns with equal Order
        // keep their list order.
        _visibleColumns = _allColumns
            .Where(c => c.Visible)
            .OrderBy(c => c.Order)
            .ToList();
    }

    private async Task OnViewChanged(object value)
    {
        var viewId = value?.ToString();
        
        // An id that matches no view sets the view to null, which leaves the columns as they were.
        _currentView = _availableViews.FirstOrDefault(v => v.Id == viewId);
        ApplyViewToColumns();

        if (_grid != null)
        {
            // Reload makes the grid fetch its data again after the view change.
            await _grid.Reload();
        }

        StateHasChanged();
    }

    /// <summary>
    /// These wrap the handlers as EventCallbacks, so this component re-renders after the settings
    /// panel invokes them.
    /// </summary>
    private EventCallback<(string PropertyName, bool Visible)> HandleColumnVisibilityChanged => 
        EventCallback.Factory.Create<(string, bool)>(
            this, OnColumnVisibilityChanged);

    private EventCallback<ViewDefinition> HandleViewSave => 
        EventCallback.Factory.Create<ViewDefinition>(this, OnViewSave);

    private EventCallback<string> HandleViewDelete => 
        EventCallback.Factory.Create<string>(this, OnViewDelete);

    private void OnColumnVisibilityChanged((string PropertyName, bool Visible) args)
    {
        var column = _allColumns.FirstOrDefault(c => c.PropertyName == args.PropertyName);
        if (column != null)
        {
            column.Visible = args.Visible;
            // The view is not reapplied here, or it would copy its own visibility back over the toggle.
            UpdateVisibleColumns();
            StateHasChanged();
        }
    }

    private async Task OnViewSave(ViewDefinition view)
    {
        // A view made or imported in the settings panel is kept under this list's key.
        view.EntityKey = EntityKey;
        await ViewPersistence.SaveViewAsync(view);
        _availableViews = await ViewPersistence.GetViewsAsync(EntityKey);
        // The saved view becomes current but is not applied to the columns here.
        _currentView = view;
        StateHasChanged();
    }

    private async Task OnViewDelete(string viewId)
    {
        await ViewPersistence.DeleteViewAsync(EntityKey, viewId);
        _availableViews = await ViewPersistence.GetViewsAsync(EntityKey);
        
        if (_currentView?.Id == viewId)
        {
            // After the current view is deleted, the columns keep the settings last applied to
            // them.
            _currentView = null;
            ApplyViewToColumns();
        }
        
        StateHasChanged();
    }

    private string FormatValue(object? value, string? formatString)
    {
        if (value == null)
            return string.Empty;

        if (!string.IsNullOrEmpty(formatString) && value is IFormattable formattable)
        {
            // A null provider means the current culture is used. Under en-US, 1234.5 with "N2"
            // gives "1,234.50".
            return formattable.ToString(formatString, null);
        }

        return value.ToString() ?? string.Empty;
    }
}
