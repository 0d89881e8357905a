/*
 * Renders a list definition as a Radzen grid or a card stack, with each page fetched through an
 * ISsDataSource. Initialization clones and validates the definition, seeds the page size and the
 * mobile sort key, and, when view management is on, loads the saved views and applies the default
 * one. The first parameter pass that yields a source runs the first query. Grid load events,
 * mobile sort changes, view selection and retry each build an SsQuery and pass it to ReloadAsync,
 * which stores the page, total and issues and re-renders. Applied views and the settings modal
 * change the cloned column definitions in place, and saving a view reads them back together with
 * the last query.
 */
using System.Collections.Concurrent;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Radzen;
using Radzen.Blazor;
using MelnoLia.Controls.Data;
using MelnoLia.Controls.Interfaces;
using MelnoLia.Controls.Models;
using MelnoLia.Controls.Models.Schema;
using MelnoLia.Controls.Query;
using MelnoLia.Controls.Resources;
using MelnoLia.Controls.Services;
using MelnoLia.Globalization;

namespace MelnoLia.Controls.Components.DynamicList
{
    /// <summary>
    /// The authorable list: one component that renders a <see cref="SsListDefinition"/>
    /// as a Radzen grid (desktop) or an adaptive card stack (mobile), with view
    /// management (save/load/delete/set-default), a settings modal, and
    /// currency-aware cells. A definition-data-driven list that consumes
    /// MelnoLia.Controls' own primitives — <see cref="SsAdaptiveList{TItem}"/> for the
    /// responsive shell and <see cref="RadzenDataGrid{TItem}"/> for the desktop grid, which
    /// already implements column visible/order/width, filtering, sorting, and paging.
    /// Server round-trips are delegated to an <see cref="ISsDataSource{TItem}"/>;
    /// Radzen never queries the server itself.
    /// </summary>
    public class SsDynamicList<TItem> : ComponentBase, IDisposable
    {
        /// <summary>
        /// Holds the definition from ResolveDefinition; ApplyView, ToggleColumn and the settings
        /// modal change its columns in place, and every render reads from it.
        /// </summary>
        private SsListDefinition? _definition;
        /// <summary>
        /// Null until a parameter pass supplies Data or DataSource; OnParametersSetAsync uses that
        /// null to detect the first load.
        /// </summary>
        private ISsDataSource<TItem>? _source;
        private IReadOnlyList<TItem> _items = Array.Empty<TItem>();
        /// <summary>
        /// Total row count reported by the source, passed to the grid's Count so the pager spans
        /// every row rather than just the current page.
        /// </summary>
        private int _totalCount;
        /// <summary>
        /// Starts at 25, then the definition's DefaultPageSize replaces it during initialization,
        /// and ApplyView replaces it again with a view's PageSize.
        /// </summary>
        private int _pageSize = 25;
        /// <summary>
        /// Starts true so the first render shows the loading state before any query has returned.
        /// </summary>
        private bool _loading = true;
        /// <summary>
        /// When set, the render shows the error panel with a retry button instead of the list.
        /// </summary>
        private bool _loadFailed;
        private bool _settingsOpen;
        private List<ViewDefinition> _views = new();
        private ViewDefinition? _currentView;
        /// <summary>
        /// The most recent query passed to ReloadAsync; RetryAsync reruns it, and SaveViewAsync
        /// copies its sorts and filters into the new view.
        /// </summary>
        private SsQuery _lastQuery = SsQuery.All;
        private IReadOnlyList<SsQueryIssue> _issues = Array.Empty<SsQueryIssue>();
        /// <summary>
        /// Key of the sort picked on the mobile card list; BuildQuery uses it only when the current
        /// view has no sorts, and an empty string means no sort.
        /// </summary>
        private string _mobileSortKey = "";
        private bool _mobileSortAscending = true;
        /// <summary>
        /// Cancelled in Dispose; its token goes to every QueryAsync call so a load still running
        /// after disposal ends as an OperationCanceledException.
        /// </summary>
        private readonly CancellationTokenSource _disposeCts = new();

        // ----- Parameters ------------------------------------------------------

        [Parameter] public SsListDefinition? Definition { get; set; }

        /// <summary>In-memory data, filtered/sorted/paged client-side. Use DataSource for a server round-trip backend.</summary>
        [Parameter] public IEnumerable<TItem>? Data { get; set; }

        /// <summary>Server-side backend. When set, Data is ignored. The data source
        /// must honor the full query (filter, sort, skip, take) itself — Radzen only
        /// renders whatever comes back.</summary>
        [Parameter] public ISsDataSource<TItem>? DataSource { get; set; }

        /// <summary>Optional host-supplied adaptive card template.</summary>
        [Parameter] public RenderFragment<TItem>? CardTemplate { get; set; }

        /// <summary>Optional row actions (selection, navigation, delete). Rendered
        /// in a final column on desktop and at the card footer on mobile.</summary>
        [Parameter] public RenderFragment<TItem>? RowActions { get; set; }

        /// <summary>Fired when a row/card is acted on.</summary>
        [Parameter] public EventCallback<TItem> OnRowSelected { get; set; }

        /// <summary>
        /// When null, the render falls back to the localized "Empty" string.
        /// </summary>
        [Parameter] public string? EmptyMessage { get; set; }
        [Parameter] public string? EmptyIcon { get; set; } = "inbox";

        // ----- DI --------------------------------------------------------------

        [Inject] private ICultureContext CultureContext { get; set; } = default!;
        /// <summary>
        /// Only compared with NullCurrencyConverter, to decide whether the currency picker is
        /// shown.
        /// </summary>
        [Inject] private ICurrencyConverter Converter { get; set; } = default!;
        [Inject] private IViewPersistenceService ViewPersistence { get; set; } = default!;
        /// <summary>
        /// Looked up by name for Custom columns that carry a PluginName.
        /// </summary>
        [Inject] private PluginRegistry PluginRegistry { get; set; } = default!;
        [Inject] private IStringLocalizer<SsStrings> L { get; set; } = default!;
        [Inject] private ILogger<SsDynamicList<TItem>> Logger { get; set; } = default!;

        // ----- Derived state ---------------------------------------------------

        private bool HasBlockingIssues => _issues.Any(i => i.Kind != SsQueryIssueKind.Renamed);

        /// <summary>
        /// Re-evaluated on every use and needs _definition to be set; OrderBy is stable, so columns
        /// with equal Order keep their definition order.
        /// </summary>
        private IEnumerable<SsColumnDefinition> VisibleColumns
            => _definition!.Columns.Where(c => c.Visible).OrderBy(c => c.Order);

        /// <summary>
        /// The picker needs both a real converter and at least one Money column; with either
        /// missing it is not rendered.
        /// </summary>
        private bool ShowCurrencyPicker
            => Converter is not NullCurrencyConverter && _definition!.Columns.Any(c => c.Kind == SsFieldKind.Money);

        // ===== Lifecycle & data-loading =======================================

        private SsListDefinition ResolveDefinition()
            => (Definition ?? Providers.ReflectionDefinitionProvider.GetListDefinition(typeof(TItem))).Clone();

        /// <summary>
        /// Blazor awaits this before OnParametersSetAsync, but may render while it waits, so
        /// _definition is set before the first await because BuildRenderTree dereferences it.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            _definition = ResolveDefinition();
            // Validate runs on the clone before any view is applied or any query is built from it.
            _definition.Validate();
            _pageSize = _definition.Capabilities.DefaultPageSize;
            // Takes the first visible sortable column in display order, or an empty string when
            // there is none, so the mobile list starts with a sort even with no view.
            _mobileSortKey = VisibleColumns.FirstOrDefault(c => c.Sortable)?.Key ?? "";
            // Removed again in Dispose; without that, the context would keep calling into a
            // disposed component.
            CultureContext.Changed += OnCultureChanged;

            if (_definition.Capabilities.EnableViewManagement)
            {
                // The list is loaded before the default view so the view selector has its options
                // on the first render after this await.
                _views = await ViewPersistence.GetViewsAsync(_definition.EntityKey);
                _currentView = await ViewPersistence.GetDefaultViewAsync(_definition.EntityKey);
                // GetDefaultViewAsync may return null, in which case ApplyView only clears
                // _currentView and leaves the definition's column settings as they are.
                ApplyView(_currentView);
            }
        }

        /// <summary>
        /// Runs after each parameter set; the source is rebuilt every time, but only the pass where
        /// _source was null before and is now set triggers a load here, and later loads come from
        /// grid, sort and view events.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            bool firstLoad = _source is null;
            // DataSource takes precedence over Data; with neither set the source stays null. The
            // inline ResolveDefinition covers a call that finds _definition still unset.
            _source = DataSource ?? (Data is not null ? new SsEnumerableDataSource<TItem>(Data, _definition ?? (_definition = ResolveDefinition())) : null);

            if (firstLoad && _source is not null)
            {
                await ReloadAsync(BuildQuery(0));
            }
        }

        /// <summary>
        /// Builds a query from the applied view's filters and sorts, starting at the given row;
        /// grid-driven loads build their own query in OnGridLoadData instead.
        /// </summary>
        private SsQuery BuildQuery(int skip)
        {
            // View filters are stored with operator strings, so each is mapped back through
            // ParseOperator; with no view the list is empty.
            List<SsFilter> filters = (_currentView?.Filters ?? new List<FilterState>())
                .Select(f => new SsFilter(f.PropertyName, ParseOperator(f.Operator), f.Value))
                .ToList();
            List<SsSort> sorts = (_currentView?.Sorts ?? new List<SortState>())
                .Select(s => new SsSort(s.PropertyName, s.Descending))
                .ToList();

            // With no view sorts and, for example, _mobileSortKey "Name" and _mobileSortAscending
            // true, this yields one SsSort("Name", false), since the second argument is the
            // descending flag.
            if (sorts.Count == 0 && !string.IsNullOrEmpty(_mobileSortKey))
            {
                sorts = [new SsSort(_mobileSortKey, !_mobileSortAscending)];
            }

            // With paging off, take becomes int.MaxValue so the source returns every matching row
            // in one page.
            int take = _definition!.Capabilities.AllowPaging ? _pageSize : int.MaxValue;
            return new SsQuery(filters, sorts, skip, take);
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "Contains" or "EQ" fall to the default arm;
        /// both "eq" and "equals" map to Equals, and any unknown string becomes Contains.
        /// </summary>
        private static SsFilterOperator ParseOperator(string op) => op switch
        {
            "contains" => SsFilterOperator.Contains,
            "eq" or "equals" => SsFilterOperator.Equals,
            "ne" => SsFilterOperator.NotEquals,
            "gt" => SsFilterOperator.GreaterThan,
            "ge" => SsFilterOperator.GreaterOrEqual,
            "lt" => SsFilterOperator.LessThan,
            "le" => SsFilterOperator.LessOrEqual,
            _ => SsFilterOperator.Contains,
        };

        /// <summary>
        /// Writes the short strings ParseOperator reads, so each of the seven listed operators
        /// survives a save and reload of a view unchanged.
        /// </summary>
        private static string OperatorToString(SsFilterOperator op) => op switch
        {
            SsFilterOperator.Contains => "contains",
            SsFilterOperator.Equals => "eq",
            SsFilterOperator.NotEquals => "ne",
            SsFilterOperator.GreaterThan => "gt",
            SsFilterOperator.GreaterOrEqual => "ge",
            SsFilterOperator.LessThan => "lt",
            SsFilterOperator.LessOrEqual => "le",
            _ => "contains",
        };

        /// <summary>Radzen's grid drives paging/filter/sort itself and passes a
        /// LoadDataArgs per change — translate that into one SsQuery and run it.</summary>
        private async Task OnGridLoadData(LoadDataArgs args)
        {
            // A null Filters collection counts as empty, and descriptors lacking a property or a
            // value are dropped before mapping.
            List<SsFilter> filters = (args.Filters ?? Array.Empty<FilterDescriptor>())
                .Where(f => f.Property != null && f.FilterValue != null)
                .Select(f => new SsFilter(f.Property!, MapRadzenOperator(f.FilterOperator), f.FilterValue!))
                .ToList();
            // Only SortOrder.Descending gives a descending sort; ascending or unset orders are
            // ascending.
            List<SsSort> sorts = (args.Sorts ?? Array.Empty<SortDescriptor>())
                .Where(s => s.Property != null)
                .Select(s => new SsSort(s.Property!, s.SortOrder == SortOrder.Descending))
                .ToList();

            // When the grid reports no filters or no sorts, the current view's fill in for them.
            // Without this, a header sort, a page change or the first grid load after applying a
            // view would drop its saved filters or ordering.
            if (filters.Count == 0)
            {
                // Reuses BuildQuery only for the view's filters; the skip of 0 passed here has no
                // effect on them.
                filters = BuildQuery(0).Filters.ToList();
            }
            if (sorts.Count == 0)
            {
                // Unlike BuildQuery, the mobile sort key is not used as a fallback here, so with
                // no view sorts and no header sort the query has no ordering.
                var viewSorts = _currentView?.Sorts;
                if (viewSorts?.Count > 0)
                {
                    sorts = viewSorts.Select(s => new SsSort(s.PropertyName, s.Descending)).ToList();
                }
            }

            // A missing Skip starts at the first row. A missing Top uses the current page size,
            // for example 25 when the definition or view sets nothing else. With paging off, every
            // row is asked for, as in BuildQuery.
            await ReloadAsync(new SsQuery(filters, sorts, args.Skip ?? 0,
                _definition!.Capabilities.AllowPaging ? args.Top ?? _pageSize : int.MaxValue));
        }

        /// <summary>
        /// A null operator or any Radzen operator not listed here maps to Contains.
        /// </summary>
        private static SsFilterOperator MapRadzenOperator(FilterOperator? op) => op switch
        {
            FilterOperator.Contains => SsFilterOperator.Contains,
            FilterOperator.Equals => SsFilterOperator.Equals,
            FilterOperator.NotEquals => SsFilterOperator.NotEquals,
            FilterOperator.GreaterThan => SsFilterOperator.GreaterThan,
            FilterOperator.GreaterThanOrEquals => SsFilterOperator.GreaterOrEqual,
            FilterOperator.LessThan => SsFilterOperator.LessThan,
            FilterOperator.LessThanOrEquals => SsFilterOperator.LessOrEqual,
            _ => SsFilterOperator.Contains,
        };

        /// <summary>
        /// The query is recorded before it runs, so RetryAsync can rerun it even when this attempt
        /// throws.
        /// </summary>
        private async Task ReloadAsync(SsQuery query)
        {
            _lastQuery = query;
            _loading = true;
            _loadFailed = false;
            try
            {
                // With no source the list shows as empty with a zero count instead of calling
                // anything.
                if (_source is null)
                {
                    _items = Array.Empty<TItem>();
                    _totalCount = 0;
                    _issues = Array.Empty<SsQueryIssue>();
                    return;
                }
                var page = await _source.QueryAsync(query, _disposeCts.Token);
                _items = page.Items;
                _totalCount = page.TotalCount;
                // A page with null Issues is treated as having none, which also hides the issues
                // panel.
                _issues = page.Issues ?? Array.Empty<SsQueryIssue>();
            }
            catch (OperationCanceledException)
            {
                // The component was disposed — not an error.
            }
            catch (Exception ex)
            {
                // _totalCount keeps its previous value here, but nothing reads it for display
                // while _loadFailed is set, since the grid is not rendered.
                Logger.LogError(ex, "SsDynamicList '{EntityKey}' data source failed", _definition!.EntityKey);
                _loadFailed = true;
                _items = Array.Empty<TItem>();
                _issues = Array.Empty<SsQueryIssue>();
            }
            finally
            {
                // The finally block also runs after the early return and after cancellation, so
                // the loading flag is always cleared and a render is always requested.
                _loading = false;
                StateHasChanged();
            }
        }

        // ===== Views ============================

        private async Task RetryAsync() => await ReloadAsync(_lastQuery);

        /// <summary>
        /// Copies a view's column visibility, order and width onto the matching definition columns
        /// by key; columns the view does not mention keep their current settings.
        /// </summary>
        private void ApplyView(ViewDefinition? view)
        {
            _currentView = view;
            if (view is null)
            {
                // A null view only clears _currentView; column settings and page size stay as the
                // last applied view left them.
                return;
            }

            foreach (var col in _definition!.Columns)
            {
                var state = view.Columns.FirstOrDefault(c => c.PropertyName == col.Key);
                if (state is not null)
                {
                    col.Visible = state.Visible;
                    col.Order = state.Order;
                    col.Width = state.Width;
                }
            }
            // A view's PageSize replaces the current one unconditionally; the new size takes
            // effect in the next query and the next grid render.
            _pageSize = view.PageSize;
        }

        /// <summary>
        /// Applies the chosen view, or none, and reloads from the first row so its filters and
        /// sorts take effect.
        /// </summary>
        private async Task OnViewSelected(ViewDefinition? view)
        {
            ApplyView(view);
            await ReloadAsync(BuildQuery(0));
        }

        /// <summary>
        /// Snapshots the current column settings plus the sorts and filters of the last query run,
        /// which may come from grid header clicks rather than from a view.
        /// </summary>
        private async Task SaveViewAsync(string name)
        {
            var view = new ViewDefinition
            {
                Name = name,
                EntityKey = _definition!.EntityKey,
                Columns = _definition.Columns.Select(c => new ColumnState { PropertyName = c.Key, Visible = c.Visible, Order = c.Order, Width = c.Width }).ToList(),
                Sorts = _lastQuery.Sorts.Select(s => new SortState { PropertyName = s.Key, Descending = s.Descending }).ToList(),
                Filters = _lastQuery.Filters.Select(f => new FilterState { PropertyName = f.Key, Operator = OperatorToString(f.Operator), Value = f.Value?.ToString() }).ToList(),
                PageSize = _pageSize,
            };
            await ViewPersistence.SaveViewAsync(view);
            _views = await ViewPersistence.GetViewsAsync(_definition!.EntityKey);
            // The object built here becomes the current view, not the instance that the
            // persistence service returns in the refreshed list.
            _currentView = view;
        }

        private async Task DeleteViewAsync(string viewId)
        {
            await ViewPersistence.DeleteViewAsync(_definition!.EntityKey, viewId);
            _views = await ViewPersistence.GetViewsAsync(_definition!.EntityKey);
            // Deleting the applied view resets to no view and reloads; deleting any other view
            // only refreshes the list.
            if (_currentView?.Id == viewId)
            {
                await OnViewSelected(null);
            }
        }

        /// <summary>
        /// Only changes which view persistence reports as default; the applied view and the data
        /// stay as they are.
        /// </summary>
        private async Task SetDefaultAsync(string viewId)
        {
            await ViewPersistence.SetDefaultViewAsync(_definition!.EntityKey, viewId);
            _views = await ViewPersistence.GetViewsAsync(_definition!.EntityKey);
        }

        /// <summary>
        /// An unknown key is ignored. No reload happens, since visibility is applied at render
        /// time; the settings callback calls StateHasChanged afterwards.
        /// </summary>
        private void ToggleColumn(string key, bool visible)
        {
            var col = _definition!.Columns.FirstOrDefault(c => c.Key == key);
            if (col is not null)
            {
                col.Visible = visible;
            }
        }

        /// <summary>
        /// Starts again from the first row after a mobile sort change, and the new key only affects
        /// the query when the applied view has no sorts of its own.
        /// </summary>
        private async Task OnMobileSortChanged(SsSortChangedArgs args)
        {
            _mobileSortKey = args.SortBy;
            _mobileSortAscending = args.Ascending;
            await ReloadAsync(BuildQuery(0));
        }

        // ----- Currency --------------------------------------------------------

        private async Task SetDisplayCurrencyAsync(string? code)
            => await CultureContext.SetDisplayCurrencyAsync(string.IsNullOrEmpty(code) ? null : code);

        // ----- Cell rendering --------------------------------------------------

        private async void OnCultureChanged() => await InvokeAsync(StateHasChanged);

        /// <summary>
        /// A column without a ValueAccessor yields null, which the formatters show as empty.
        /// </summary>
        private object? CellValue(SsColumnDefinition col, TItem item) => col.ValueAccessor?.Invoke(item!);

        /// <summary>
        /// Builds a Money value for a cell: a Money value is returned as it is, and any other value
        /// is converted to a decimal and paired with a currency code.
        /// </summary>
        private Money CellMoney(SsColumnDefinition col, TItem item)
        {
            var v = CellValue(col, item);
            if (v is Money m)
            {
                return m;
            }
            // Null becomes 0; other values go through Convert.ToDecimal with the invariant
            // culture, so a string "12.50" becomes 12.50 whatever the UI culture.
            decimal amount = v is null ? 0 : Convert.ToDecimal(v, System.Globalization.CultureInfo.InvariantCulture);
            // A fixed CurrencyCode wins; otherwise the row's value of the column named by
            // CurrencyCodeKey is used, for example "EUR", and if both are missing the code is
            // "GBP". The lookup uses all columns, so that currency column may be hidden.
            string currency = col.CurrencyCode
                ?? (col.CurrencyCodeKey is null ? null
                    : _definition!.Columns.FirstOrDefault(c => c.Key == col.CurrencyCodeKey)?.ValueAccessor?.Invoke(item!)?.ToString())
                ?? "GBP";
            return new Money(amount, currency);
        }

        /// <summary>
        /// Turns a cell value into display text in the context's FormatCulture; null becomes an
        /// empty string.
        /// </summary>
        private string FormatCell(SsColumnDefinition col, TItem item)
        {
            var v = CellValue(col, item);
            if (v is null)
            {
                return "";
            }
            // An explicit FormatString takes precedence for any formattable value. Without one,
            // only Number columns use the culture's number formatting, and everything
            // else uses plain ToString.
            if (!string.IsNullOrEmpty(col.FormatString) && v is IFormattable f)
            {
                // For example, FormatString "N2" and a decimal 1234.5 give "1,234.50" under an
                // English format culture.
                return f.ToString(col.FormatString, CultureContext.FormatCulture);
            }
            return v is IFormattable fm && col.Kind == SsFieldKind.Number
                ? fm.ToString(null, CultureContext.FormatCulture)
                : v.ToString() ?? "";
        }

        /// <summary>
        /// Unsubscribes before cancelling so no culture change re-renders the component while it is
        /// being torn down.
        /// </summary>
        public void Dispose()
        {
            CultureContext.Changed -= OnCultureChanged;
            _disposeCts.Cancel();
        }

        // ===== Rendering ======================================================

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // aria-busy follows the loading flag, so assistive tools know while a query runs.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "ss-dynamic-list");
            builder.AddAttribute(2, "aria-busy", _loading);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "ss-dynamic-list__toolbar");
            // The title is optional and is resolved against the UI culture on every render, so a
            // culture change updates it.
            if (_definition!.Title is not null)
            {
                builder.OpenElement(5, "span");
                builder.AddAttribute(6, "class", "ss-dynamic-list__title");
                builder.AddContent(7, _definition.Title.Resolve(CultureContext.UiCulture, L));
                builder.CloseElement();
            }
            // Pushes the selectors and the settings button to the far end of the toolbar.
            builder.AddMarkupContent(8, "<span class=\"ss-dynamic-list__spacer\"></span>");

            // The view selector appears only when view management is on and at least one view has
            // been saved.
            if (_definition.Capabilities.EnableViewManagement && _views.Count > 0)
            {
                builder.OpenElement(9, "select");
                builder.AddAttribute(10, "class", "ss-dynamic-list__view-select");
                // The select's own value, not only the options' selected flags, follows the applied
                // view: a browser ignores selected on an option the user has already picked.
                builder.AddAttribute(10, "value", _currentView?.Id ?? "");
                builder.AddAttribute(11, "aria-label", L["Views"].Value);
                // The empty value of the default option matches no view, so picking it passes null
                // and resets to no view.
                builder.AddAttribute(12, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => OnViewSelected(_views.FirstOrDefault(view => view.Id == e.Value?.ToString()))));
                builder.OpenElement(13, "option");
                builder.AddAttribute(14, "value", "");
                builder.AddAttribute(14, "selected", _currentView is null);
                builder.AddContent(15, L["DefaultView"].Value);
                builder.CloseElement();
                foreach (var v in _views)
                {
                    builder.OpenElement(16, "option");
                    builder.AddAttribute(17, "value", v.Id);
                    builder.AddAttribute(18, "selected", v.Id == _currentView?.Id);
                    builder.AddContent(19, v.Name);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // Shown only when ShowCurrencyPicker holds; the choice is stored on the culture
            // context, whose Changed event re-renders this list.
            if (ShowCurrencyPicker)
            {
                builder.OpenElement(20, "select");
                builder.AddAttribute(21, "class", "ss-dynamic-list__currency-select");
                builder.AddAttribute(22, "aria-label", L["DisplayCurrency"].Value);
                builder.AddAttribute(23, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => SetDisplayCurrencyAsync(e.Value?.ToString())));
                builder.OpenElement(24, "option");
                builder.AddAttribute(25, "value", "");
                builder.AddAttribute(26, "selected", CultureContext.DisplayCurrency is null);
                builder.AddContent(27, L["NoConversion"].Value);
                builder.CloseElement();
                // Offers every code in CurrencyRegistry, marking the one that matches the current
                // display currency.
                foreach (var c in CurrencyRegistry.All)
                {
                    builder.OpenElement(28, "option");
                    builder.AddAttribute(29, "value", c.Code);
                    builder.AddAttribute(30, "selected", c.Code == CultureContext.DisplayCurrency);
                    builder.AddContent(31, c.Code);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // The settings modal only opens from this button, so with view management off it stays
            // closed.
            if (_definition.Capabilities.EnableViewManagement)
            {
                builder.OpenElement(32, "button");
                builder.AddAttribute(33, "class", "ss-dynamic-list__settings-btn");
                builder.AddAttribute(34, "aria-label", L["ListSettings"].Value);
                builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _settingsOpen = true));
                builder.AddMarkupContent(36, "<span class=\"material-icons\" aria-hidden=\"true\">settings</span>");
                builder.CloseElement();
            }
            builder.CloseElement();

            // An empty issue list renders nothing here.
            if (_issues.Count > 0)
            {
                // Saved-view columns (or sorts/filters on fields that no longer exist
                // on the model) were dropped before the query ran — say so rather than
                // silently showing fewer columns.
                builder.OpenElement(37, "div");
                // The extra info modifier is added only when every issue is of kind Renamed.
                builder.AddAttribute(38, "class", "ss-dynamic-list__issues" + (HasBlockingIssues ? "" : " ss-dynamic-list__issues--info"));
                builder.AddAttribute(39, "role", "status");
                builder.OpenElement(40, "span");
                builder.AddAttribute(41, "class", "ss-dynamic-list__issues-title");
                builder.AddContent(42, L[HasBlockingIssues ? "QueryIssues" : "QueryIssuesRenamedOnly"].Value);
                builder.CloseElement();
                builder.OpenElement(43, "ul");
                foreach (var issue in _issues)
                {
                    builder.OpenElement(44, "li");
                    // The issue kind, lowercased, becomes a modifier class so each kind can be
                    // styled apart.
                    builder.AddAttribute(45, "class", "ss-dynamic-list__issue ss-dynamic-list__issue--" + issue.Kind.ToString().ToLowerInvariant());
                    builder.AddContent(46, SsQueryIssueText.IssueText(issue, L));
                    builder.CloseElement();
                }
                builder.CloseElement();
                // Reset is offered only when a view is applied; it clears the view and reloads.
                if (_currentView is not null)
                {
                    builder.OpenElement(47, "button");
                    builder.AddAttribute(48, "class", "ss-dynamic-list__issues-reset");
                    builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnViewSelected(null)));
                    builder.AddContent(50, L["ResetView"].Value);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // Failure replaces the whole list with an alert and a retry that reruns the last
            // query.
            if (_loadFailed)
            {
                builder.OpenElement(51, "div");
                builder.AddAttribute(52, "class", "ss-dynamic-list__error");
                builder.AddAttribute(53, "role", "alert");
                builder.OpenElement(54, "span");
                builder.AddContent(55, L["LoadFailed"].Value);
                builder.CloseElement();
                builder.OpenElement(56, "button");
                builder.AddAttribute(57, "class", "ss-dynamic-list__retry");
                builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RetryAsync));
                builder.AddContent(59, L["Retry"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // SsAdaptiveList receives both the grid fragment and the card fragment along with
                // the items.
                builder.OpenComponent<SsAdaptiveList<TItem>>(60);
                builder.AddComponentParameter(61, "Items", _items);
                builder.AddComponentParameter(62, "IsLoading", _loading);
                builder.AddComponentParameter(63, "EmptyMessage", EmptyMessage ?? L["Empty"].Value);
                builder.AddComponentParameter(64, "EmptyIcon", EmptyIcon);
                // Rebuilt on each render from the visible sortable columns, so hiding a column
                // also removes its sort option.
                builder.AddComponentParameter(65, "SortOptions", MobileSortOptions);
                builder.AddComponentParameter(66, "OnSortChanged", EventCallback.Factory.Create<SsSortChangedArgs>(this, OnMobileSortChanged));
                builder.AddComponentParameter(67, "GridView", (RenderFragment<IEnumerable<TItem>>)GridFragment);
                builder.AddComponentParameter(68, "CardTemplate", (RenderFragment<TItem>)CardFragment);
                builder.CloseComponent();
            }

            // Always rendered; its Open parameter decides whether it shows, and closing flows back
            // through OpenChanged.
            builder.OpenComponent<SsDynamicListSettings>(69);
            builder.AddComponentParameter(70, "Open", _settingsOpen);
            builder.AddComponentParameter(71, "OpenChanged", EventCallback.Factory.Create<bool>(this, v => _settingsOpen = v));
            // Passes the same column list the grid renders from, so toggles made in the modal show
            // up after the next render.
            builder.AddComponentParameter(72, "Columns", _definition.Columns);
            builder.AddComponentParameter(73, "Views", _views);
            builder.AddComponentParameter(74, "CurrentViewId", _currentView?.Id);
            builder.AddComponentParameter(75, "Issues", _issues);
            // The callback receives the column key and the new visibility as a tuple.
            builder.AddComponentParameter(76, "OnToggleColumn", EventCallback.Factory.Create<(string, bool)>(this, t =>
            {
                ToggleColumn(t.Item1, t.Item2);
                StateHasChanged();
            }));
            builder.AddComponentParameter(77, "OnSaveView", EventCallback.Factory.Create<string>(this, SaveViewAsync));
            builder.AddComponentParameter(78, "OnDeleteView", EventCallback.Factory.Create<string>(this, DeleteViewAsync));
            builder.AddComponentParameter(79, "OnSetDefault", EventCallback.Factory.Create<string>(this, SetDefaultAsync));
            builder.CloseComponent();

            builder.CloseElement();
        }

        // Only Data/Count/LoadData/Filter/Sort/Paging are passed here — the grid's
        // multi-select value is deliberately not bound: selection belongs to
        // whatever host wraps the list with its own bulk actions.
        private RenderFragment GridFragment(IEnumerable<TItem> items) => builder =>
        {
            // Items come from SsAdaptiveList, while the Count set here is the source's total, so
            // the pager spans every page.
            builder.OpenComponent<RadzenDataGrid<TItem>>(0);
            builder.AddComponentParameter(1, "Data", items);
            builder.AddComponentParameter(2, "Count", _totalCount);
            // Every grid page, sort or filter change arrives here and goes through OnGridLoadData
            // to the source.
            builder.AddComponentParameter(3, "LoadData", EventCallback.Factory.Create<LoadDataArgs>(this, OnGridLoadData));
            builder.AddComponentParameter(4, "AllowFiltering", _definition!.Capabilities.AllowFiltering);
            builder.AddComponentParameter(5, "AllowSorting", _definition.Capabilities.AllowSorting);
            builder.AddComponentParameter(6, "AllowPaging", _definition.Capabilities.AllowPaging);
            // Follows _pageSize, so applying a view with another page size changes the grid's page
            // length.
            builder.AddComponentParameter(7, "PageSize", _pageSize);
            builder.AddComponentParameter(8, "RowSelect", EventCallback.Factory.Create<TItem>(this, item => OnRowSelected.InvokeAsync(item)));
            builder.AddComponentParameter(9, "Columns", (RenderFragment)BuildColumns);
            builder.CloseComponent();
        };

        /// <summary>
        /// Adds one grid column per visible column in order, then an actions column when the host
        /// supplies RowActions.
        /// </summary>
        private void BuildColumns(RenderTreeBuilder builder)
        {
            foreach (var col in VisibleColumns)
            {
                builder.OpenComponent<RadzenDataGridColumn<TItem>>(0);
                // The key set as Property is what the grid's filter and sort descriptors carry
                // back, so it becomes the key of each SsFilter and SsSort.
                builder.AddComponentParameter(1, "Property", col.Key);
                builder.AddComponentParameter(2, "Title", col.Label.Resolve(CultureContext.UiCulture, L));
                // A column is sortable or filterable only when both its own flag and the
                // definition's capability allow it.
                builder.AddComponentParameter(3, "Sortable", col.Sortable && _definition!.Capabilities.AllowSorting);
                builder.AddComponentParameter(4, "Filterable", col.Filterable && _definition!.Capabilities.AllowFiltering);
                // A width becomes a pixel value; null leaves the width to the grid.
                builder.AddComponentParameter(5, "Width", col.Width.HasValue ? $"{col.Width}px" : null);
                builder.AddComponentParameter(6, "Template", (RenderFragment<TItem>)(item => CellFragment(col, item)));
                builder.CloseComponent();
            }
            if (RowActions is not null)
            {
                builder.OpenComponent<RadzenDataGridColumn<TItem>>(7);
                builder.AddComponentParameter(8, "Sortable", false);
                builder.AddComponentParameter(9, "Filterable", false);
                // The actions column has a fixed width of 120px and never sorts or filters.
                builder.AddComponentParameter(10, "Width", "120px");
                builder.AddComponentParameter(11, "Template", (RenderFragment<TItem>)(item => RowActions(item)));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Builds a mobile card for a row; a host CardTemplate replaces the whole card, otherwise a
        /// card is built from the visible columns.
        /// </summary>
        private RenderFragment CardFragment(TItem item) => builder =>
        {
            if (CardTemplate is not null)
            {
                builder.AddContent(0, CardTemplate(item));
                return;
            }

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "ss-dynamic-list__card");
            builder.AddAttribute(3, "role", "listitem");
            // Tapping anywhere on the card raises OnRowSelected with that row.
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnRowSelected.InvokeAsync(item)));
            // Columns with a plugin or a cell template are left out of the default card, so cards
            // only show plain text and money values.
            var visible = VisibleColumns.Where(c => c.PluginName is null && c.CellTemplate is null).ToList();
            if (visible.Count > 0)
            {
                builder.OpenElement(4, "p");
                builder.AddAttribute(5, "class", "ss-dynamic-list__card-title");
                // The first remaining column becomes the card title.
                builder.AddContent(6, FormatCell(visible[0], item));
                builder.CloseElement();
            }
            if (visible.Count > 1)
            {
                builder.OpenElement(7, "p");
                builder.AddAttribute(8, "class", "ss-dynamic-list__card-sub");
                // The subtitle joins the next two columns but drops any Money column: with visible
                // columns Name, Status, Amount and Date, it shows only Status, and Date never
                // appears.
                builder.AddContent(9, string.Join(" · ", visible.Skip(1).Take(2).Where(c => c.Kind != SsFieldKind.Money).Select(c => FormatCell(c, item))));
                builder.CloseElement();
            }
            // Every Money column gets its own line rendered by SsMoneyCell.
            foreach (var col in visible.Where(c => c.Kind == SsFieldKind.Money))
            {
                builder.OpenElement(10, "p");
                builder.AddAttribute(11, "class", "ss-dynamic-list__card-money");
                builder.OpenComponent<SsMoneyCell>(12);
                builder.AddComponentParameter(13, "Value", CellMoney(col, item));
                builder.CloseComponent();
                builder.CloseElement();
            }
            if (RowActions is not null)
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "ss-dynamic-list__card-actions");
                builder.AddContent(16, RowActions(item));
                builder.CloseElement();
            }
            builder.CloseElement();
        };

        /// <summary>
        /// Each visible sortable column becomes a mobile sort option, labelled in the UI culture
        /// and keyed by column key.
        /// </summary>
        private List<SsSortOption> MobileSortOptions
            => VisibleColumns.Where(c => c.Sortable).Select(c => new SsSortOption
            {
                Label = c.Label.Resolve(CultureContext.UiCulture, L),
                Value = c.Key,
            }).ToList();

        /// <summary>
        /// Renders one grid cell: a column CellTemplate wins over everything, otherwise the column
        /// kind picks the rendering.
        /// </summary>
        private RenderFragment CellFragment(SsColumnDefinition col, TItem item) => builder =>
        {
            if (col.CellTemplate is not null)
            {
                builder.AddContent(0, col.CellTemplate(item!));
                return;
            }

            switch (col.Kind)
            {
                case SsFieldKind.Money:
                    builder.OpenComponent<SsMoneyCell>(0);
                    builder.AddAttribute(1, "Value", CellMoney(col, item));
                    builder.CloseComponent();
                    break;

                case SsFieldKind.Boolean:
                    // Only a boxed true counts as checked; null or a non-boolean value shows as
                    // false.
                    bool flag = CellValue(col, item) is true;
                    builder.OpenElement(0, "span");
                    builder.AddAttribute(1, "class", flag ? "ss-bool ss-bool--true" : "ss-bool ss-bool--false");
                    builder.AddContent(2, flag ? "✓" : "—");
                    builder.CloseElement();
                    break;

                // A Custom column without a PluginName skips this case and is formatted as plain
                // text by the default arm.
                case SsFieldKind.Custom when col.PluginName is not null:
                {
                    var plugin = PluginRegistry.GetListPlugin(col.PluginName);
                    // An unknown plugin name logs a warning each time the cell renders and falls
                    // back to plain formatting.
                    if (plugin is null)
                    {
                        Logger.LogWarning("SsDynamicList: unknown plugin '{Plugin}' on column '{Key}'", col.PluginName, col.Key);
                        builder.AddContent(0, FormatCell(col, item));
                        break;
                    }
                    var value = CellValue(col, item);
                    // PropertyType comes from the runtime type of the value and falls back to
                    // string when the value is null.
                    var context = new ColumnContext
                    {
                        PropertyName = col.Key,
                        PropertyType = value?.GetType() ?? typeof(string),
                        RowData = item,
                        Parameters = col.PluginParameters is null ? null : col.PluginParameters.ToDictionary(kv => kv.Key, kv => kv.Value),
                    };
                    builder.AddContent(0, plugin.Render(value, context));
                    break;
                }

                default:
                    builder.AddContent(0, FormatCell(col, item));
                    break;
            }
        };
    }
}
