/*
 * Renders a table of TItem rows loaded from an IDataSource, with free-text search, click-to-sort
 * headers, paging, row selection, add/edit/delete callbacks and CSV export. LoadData pulls
 * everything into the data list on initialization and again on refresh. ApplyFilters then builds
 * filteredData as a deferred query over that list, and both GetPagedData and GenerateCsv read from
 * it. Each handler that changes the search text or the sort order calls ApplyFilters before
 * re-rendering, because totalPages and the page clamp are recomputed only there. Columns come from
 * the Columns parameter when it has entries, otherwise from TItem's readable properties via
 * reflection, and cells are read by property name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MelnoLia.Controls.Interfaces;
using MelnoLia.Controls.Models;

namespace MelnoLia.Controls.Components;

/// <summary>
/// Advanced data grid component with sorting, filtering, and pagination
/// </summary>
/// <typeparam name="TItem">The type of data to display</typeparam>
public class DataGrid<TItem> : ComponentBase where TItem : class
{
    /// <summary>
    /// Used only by ExportData, to hand the finished file to a browser-side function.
    /// </summary>
    [Inject] private IJSRuntime JS { get; set; } = null!;

    // Parameters
    [Parameter] public IDataSource<TItem>? DataSource { get; set; }
    [Parameter] public string? Title { get; set; }
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public List<ColumnDefinition>? Columns { get; set; }
    [Parameter] public bool AllowAdd { get; set; } = true;
    [Parameter] public bool AllowEdit { get; set; } = true;
    [Parameter] public bool AllowDelete { get; set; } = true;
    [Parameter] public bool AllowSelection { get; set; } = true;
    [Parameter] public bool AllowExport { get; set; } = true;
    [Parameter] public bool ShowToolbar { get; set; } = true;
    [Parameter] public bool ShowPagination { get; set; } = true;
    /// <summary>
    /// Rows per page and also the divisor for totalPages in ApplyFilters, so it must be positive.
    /// </summary>
    [Parameter] public int PageSize { get; set; } = 10;

    // Events
    [Parameter] public EventCallback<TItem> OnAdd { get; set; }
    [Parameter] public EventCallback<TItem> OnEdit { get; set; }
    [Parameter] public EventCallback<TItem> OnDelete { get; set; }
    /// <summary>
    /// Handlers receive the grid's selectedItems instance itself rather than a copy.
    /// </summary>
    [Parameter] public EventCallback<List<TItem>> OnSelectionChanged { get; set; }

    // Internal state
    private List<TItem> data = new();
    /// <summary>
    /// After ApplyFilters this is a deferred LINQ query over data, so each Count(), Any() or
    /// enumeration re-runs the search and sort.
    /// </summary>
    private IEnumerable<TItem> filteredData = new List<TItem>();
    /// <summary>
    /// Matched with List.Contains, so TItem's Equals decides identity; a search or a page change
    /// does not clear it.
    /// </summary>
    private List<TItem> selectedItems = new();
    private bool isLoading = false;
    private bool selectAll = false;
    private string searchText = string.Empty;
    private string sortColumn = string.Empty;
    private bool sortAscending = true;
    /// <summary>
    /// One-based; GetPagedData and the "Showing" text both assume page 1 is the first page.
    /// </summary>
    private int currentPage = 1;
    /// <summary>
    /// Zero when no rows match; recomputed only in ApplyFilters.
    /// </summary>
    private int totalPages = 0;

    protected override async Task OnInitializedAsync()
    {
        await LoadData();
    }

    /// <summary>
    /// With no DataSource this returns before touching any state, so data stays empty and the table
    /// shows its empty message. The first StateHasChanged lets the spinner render while LoadAsync
    /// is awaited. The finally block clears the flag even if LoadAsync throws, and the exception
    /// still reaches the caller.
    /// </summary>
    private async Task LoadData()
    {
        if (DataSource == null)
        {
            return;
        }

        isLoading = true;
        StateHasChanged();

        try
        {
            var query = await DataSource.LoadAsync();
            // Materialized once, so later filtering and paging enumerate this list instead of
            // calling the data source again.
            data = query.ToList();
            ApplyFilters();
        }
        finally
        {
            isLoading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Rebuilds filteredData from data in a fixed order: search, then sort, then page count. The
    /// only enumeration here is the Count() for totalPages, which runs the whole pipeline once.
    /// </summary>
    private void ApplyFilters()
    {
        filteredData = data;

        // Apply search
        if (!string.IsNullOrWhiteSpace(searchText))
        {
            filteredData = filteredData.Where(item =>
            {
                // An item matches if the ToString() of any public property contains the text,
                // ignoring case; for example "ann" matches a Name of "Joanna". Null values become
                // an empty string and so never match non-blank text.
                var properties = typeof(TItem).GetProperties();
                return properties.Any(prop =>
                {
                    var value = prop.GetValue(item)?.ToString() ?? string.Empty;
                    return value.Contains(searchText, StringComparison.OrdinalIgnoreCase);
                });
            });
        }

        // Apply sorting
        if (!string.IsNullOrEmpty(sortColumn))
        {
            // An unknown sortColumn leaves the order unchanged instead of failing.
            var property = typeof(TItem).GetProperty(sortColumn);
            if (property != null)
            {
                // Values are compared as boxed objects with the default comparer, so the sorted
                // property's values must implement IComparable and be comparable with each other.
                filteredData = sortAscending
                    ? filteredData.OrderBy(item => property.GetValue(item))
                    : filteredData.OrderByDescending(item => property.GetValue(item));
            }
        }

        // Example: 23 matches with PageSize 10 gives 2.3, rounded up to 3 pages; 0 matches gives 0
        // pages.
        totalPages = (int)Math.Ceiling(filteredData.Count() / (double)PageSize);
        
        // Move to the last page if current page is out of bounds
        if (currentPage > totalPages && totalPages > 0)
        {
            // With 3 pages and currentPage 5 the grid lands on page 3. With 0 pages the guard
            // skips this and currentPage keeps its value.
            currentPage = totalPages;
        }
    }

    /// <summary>
    /// Example: page 3 with PageSize 10 skips 20 and takes up to 10, which yields items 21 to 23
    /// when there are 23.
    /// </summary>
    private IEnumerable<TItem> GetPagedData()
    {
        var skip = (currentPage - 1) * PageSize;
        return filteredData.Skip(skip).Take(PageSize);
    }

    private List<ColumnDefinition> GetVisibleColumns()
    {
        if (Columns != null && Columns.Any())
        {
            return Columns.Where(c => c.Visible).ToList();
        }

        // Auto-generate columns from type properties
        return typeof(TItem).GetProperties()
            .Where(p => p.CanRead && !ShouldHideProperty(p))
            .Select(p => new ColumnDefinition
            {
                PropertyName = p.Name,
                DisplayName = FormatHeader(p.Name),
                Visible = true
            })
            .ToList();
    }

    private bool ShouldHideProperty(PropertyInfo property)
    {
        return property.GetCustomAttribute<Attributes.HiddenAttribute>() != null;
    }

    /// <summary>
    /// Examples: "FirstName" becomes "First Name", and "ID" becomes "I D", because every capital
    /// after the first gets a space.
    /// </summary>
    private string FormatHeader(string propertyName)
    {
        // Insert a space before each inner capital letter
        return string.Concat(propertyName.Select((x, i) => 
            i > 0 && char.IsUpper(x) ? " " + x : x.ToString()));
    }

    /// <summary>
    /// Returns null for an unknown property name, which renders as an empty cell and exports as an
    /// empty quoted field.
    /// </summary>
    private object? GetPropertyValue(TItem item, string propertyName)
    {
        var property = typeof(TItem).GetProperty(propertyName);
        if (property == null) return null;

        var value = property.GetValue(item);
        
        // Check for format attribute
        var formatAttr = property.GetCustomAttribute<Attributes.FormatAttribute>();
        // FormatAttribute only changes DateTime, decimal, double and float values; a value of any
        // other type is returned unformatted even when the attribute is present.
        if (formatAttr != null && value != null)
        {
            // The two branches read FormatString differently. DateTime.ToString takes a bare
            // specifier such as "yyyy-MM-dd", while string.Format needs a composite string such as
            // "{0:N2}", so a bare "N2" on a number would be output literally.
            if (value is DateTime dateTime)
            {
                return dateTime.ToString(formatAttr.FormatString);
            }
            else if (value is decimal || value is double || value is float)
            {
                return string.Format(formatAttr.FormatString, value);
            }
        }

        return value;
    }

    /// <summary>
    /// Column count for the colspan of the loading and empty rows: the visible columns, plus one
    /// for the checkbox and one for the actions cell. Example: 4 columns with selection and delete
    /// enabled gives 6.
    /// </summary>
    private int GetTotalColumns()
    {
        var count = GetVisibleColumns().Count;
        if (AllowSelection) count++;
        if (AllowEdit || AllowDelete) count++;
        return count;
    }

    /// <summary>
    /// Resets to page 1 before filtering, so each new search starts from its first page.
    /// </summary>
    private void HandleSearch()
    {
        currentPage = 1;
        ApplyFilters();
        StateHasChanged();
    }

    /// <summary>
    /// Clicking the sorted column flips its direction, and a different column starts ascending. The
    /// current page is kept.
    /// </summary>
    private void HandleSort(string columnName)
    {
        if (sortColumn == columnName)
        {
            sortAscending = !sortAscending;
        }
        else
        {
            sortColumn = columnName;
            sortAscending = true;
        }
        
        ApplyFilters();
        StateHasChanged();
    }

    private void ChangePage(int page)
    {
        // Out-of-range requests are ignored, which is how Previous on page 1 (asking for page 0)
        // and Next on the last page do nothing.
        if (page < 1 || page > totalPages) return;
        
        currentPage = page;
        StateHasChanged();
    }

    /// <summary>
    /// Reloads from DataSource and reapplies the current search, sort and page through LoadData.
    /// </summary>
    private async Task RefreshData()
    {
        await LoadData();
    }

    private void HandleAdd()
    {
        if (OnAdd.HasDelegate)
        {
            // The new item is built with TItem's public parameterless constructor, which TItem
            // therefore needs. The grid does not add it to data, so it only appears after LoadData
            // runs again.
            OnAdd.InvokeAsync(Activator.CreateInstance<TItem>());
        }
    }

    private void HandleEdit(TItem item)
    {
        if (OnEdit.HasDelegate)
        {
            OnEdit.InvokeAsync(item);
        }
    }

    /// <summary>
    /// As with edit, the grid only raises the callback; the row stays in data until LoadData runs
    /// again.
    /// </summary>
    private void HandleDelete(TItem item)
    {
        if (OnDelete.HasDelegate)
        {
            OnDelete.InvokeAsync(item);
        }
    }

    /// <summary>
    /// selectAll becomes true only when the selection count equals all filtered rows, not just the
    /// rows on the current page.
    /// </summary>
    private void ToggleSelection(TItem item)
    {
        if (selectedItems.Contains(item))
        {
            selectedItems.Remove(item);
        }
        else
        {
            selectedItems.Add(item);
        }

        selectAll = selectedItems.Count == filteredData.Count();
        
        if (OnSelectionChanged.HasDelegate)
        {
            OnSelectionChanged.InvokeAsync(selectedItems);
        }
    }

    /// <summary>
    /// Reads selectAll before flipping it. When the flag was true the list is cleared; otherwise
    /// every filtered row on every page is copied into a new list.
    /// </summary>
    private void HandleSelectAll()
    {
        if (selectAll)
        {
            selectedItems.Clear();
        }
        else
        {
            selectedItems = filteredData.ToList();
        }
        
        selectAll = !selectAll;
        
        if (OnSelectionChanged.HasDelegate)
        {
            OnSelectionChanged.InvokeAsync(selectedItems);
        }
    }

    /// <summary>
    /// The file name is Title (or "export") followed by the local time in yyyyMMdd_HHmmss form. The
    /// CSV is UTF-8 encoded and sent as base64, together with the name and the text/csv type, to a
    /// JavaScript function that must be registered on the page.
    /// </summary>
    private async Task ExportData()
    {
        try
        {
            var csv = GenerateCsv();
            var fileName = $"{Title ?? "export"}_{DateTime.Now:yyyyMMdd_HHmmss}.csv";
            var base64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(csv));
            
            await JS.InvokeVoidAsync("melnoLiaDownloadFile", fileName, "text/csv", base64);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Exports every filtered and sorted row across all pages, not only the visible page. It uses
    /// the same visible columns and the same formatted values as the table cells.
    /// </summary>
    private string GenerateCsv()
    {
        var csv = new System.Text.StringBuilder();
        var visibleColumns = GetVisibleColumns();

        // Headers
        csv.AppendLine(string.Join(",", visibleColumns.Select(c => EscapeCsvField(c.DisplayName ?? c.PropertyName))));

        // Data rows
        foreach (var item in filteredData)
        {
            var values = visibleColumns.Select(c => 
            {
                var value = GetPropertyValue(item, c.PropertyName)?.ToString() ?? string.Empty;
                return EscapeCsvField(value);
            });
            
            csv.AppendLine(string.Join(",", values));
        }

        return csv.ToString();
    }

    /// <summary>
    /// Empty fields are written as two quotes. Fields containing a quote, comma or line break are
    /// wrapped in quotes with inner quotes doubled, so a,"b" becomes "a,""b""". Any other field
    /// passes through unchanged.
    /// </summary>
    private static string EscapeCsvField(string field)
    {
        if (string.IsNullOrEmpty(field))
            return "\"\"";

        if (field.Contains('"') || field.Contains(',') || field.Contains('\n') || field.Contains('\r'))
        {
            return $"\"{field.Replace("\"", "\"\"")}\"";
        }

        return field;
    }

    /// <summary>
    /// Sequence numbers are fixed per source position, as Blazor's diffing requires. Elements built
    /// in loops, such as rows, cells and page buttons, reuse the same numbers on every iteration.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // CssClass is appended after a space; a null CssClass only leaves a trailing space.
        builder.AddAttribute(1, "class", "melnolia-datagrid " + CssClass);

        // Header
        if (!string.IsNullOrEmpty(Title))
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "datagrid-header");
            builder.OpenElement(4, "h4");
            builder.AddContent(5, Title);
            builder.CloseElement();
            // The Add button lives inside the title header, so without a Title no Add button is
            // rendered even when AllowAdd is true.
            if (AllowAdd)
            {
                builder.OpenElement(6, "button");
                builder.AddAttribute(7, "class", "btn btn-primary btn-sm");
                builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleAdd));
                builder.AddMarkupContent(9, "<i class=\"material-icons align-middle\">add</i> Add New\r\n                ");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // Toolbar
        if (ShowToolbar)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "datagrid-toolbar");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "search-box");
            builder.OpenElement(14, "input");
            builder.AddAttribute(15, "type", "text");
            builder.AddAttribute(16, "class", "form-control form-control-sm");
            builder.AddAttribute(17, "placeholder", "Search...");
            // Search runs on keyup and on input, so text that arrives without a key (a paste,
            // autofill) also goes back to page 1 and recounts the pages.
            builder.AddAttribute(18, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleSearch));
            builder.AddAttribute(19, "value", BindConverter.FormatValue(searchText));
            // The binder writes the typed text into searchText before HandleSearch runs.
            // SetUpdatesAttributeName tells the renderer that this event changes the value
            // attribute.
            builder.AddAttribute(20, "oninput", EventCallback.Factory.CreateBinder(this, value => { searchText = value; HandleSearch(); }, searchText));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(21, "\r\n            ");
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "toolbar-actions");
            builder.OpenElement(24, "button");
            builder.AddAttribute(25, "class", "btn btn-sm btn-outline-secondary");
            builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RefreshData));
            builder.AddMarkupContent(27, "<i class=\"material-icons align-middle\">refresh</i>");
            builder.CloseElement();
            if (AllowExport)
            {
                builder.OpenElement(28, "button");
                builder.AddAttribute(29, "class", "btn btn-sm btn-outline-primary");
                builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportData));
                builder.AddMarkupContent(31, "<i class=\"material-icons align-middle\">download</i> Export\r\n                    ");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        // Table
        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "table-responsive");
        builder.OpenElement(34, "table");
        builder.AddAttribute(35, "class", "table table-hover table-striped");

        builder.OpenElement(36, "thead");
        builder.OpenElement(37, "tr");
        if (AllowSelection)
        {
            builder.OpenElement(38, "th");
            builder.AddAttribute(39, "style", "width: 40px;");
            builder.OpenElement(40, "input");
            builder.AddAttribute(41, "type", "checkbox");
            // HandleSelectAll decides from the stored selectAll flag, and the onchange binder
            // below also writes the box's checked state into that same field.
            builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSelectAll));
            builder.AddAttribute(43, "checked", BindConverter.FormatValue(selectAll));
            builder.AddAttribute(44, "onchange", EventCallback.Factory.CreateBinder(this, value => selectAll = value, selectAll));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.CloseElement();
        }

        foreach (var column in GetVisibleColumns())
        {
            builder.OpenElement(45, "th");
            // Sorting is keyed by PropertyName, so a column whose PropertyName is not a TItem
            // property can be clicked but never sorts.
            builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleSort(column.PropertyName)));
            builder.AddAttribute(47, "style", "cursor: pointer; " + (column.Width.HasValue ? $"width: {column.Width}px;" : ""));
            builder.AddContent(48, column.DisplayName ?? column.PropertyName);
            if (sortColumn == column.PropertyName)
            {
                builder.OpenElement(49, "i");
                builder.AddAttribute(50, "class", "material-icons align-middle");
                builder.AddAttribute(51, "style", "font-size: 16px;");
                builder.AddContent(52, sortAscending ? "arrow_upward" : "arrow_downward");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        if (AllowEdit || AllowDelete)
        {
            builder.AddMarkupContent(53, "<th style=\"width: 120px;\">Actions</th>");
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(54, "\r\n            ");

        builder.OpenElement(55, "tbody");
        // The loading row takes precedence over both the empty message and the data rows.
        if (isLoading)
        {
            builder.OpenElement(56, "tr");
            builder.OpenElement(57, "td");
            builder.AddAttribute(58, "colspan", GetTotalColumns());
            builder.AddAttribute(59, "class", "text-center py-4");
            builder.AddMarkupContent(60, "<div class=\"spinner-border text-primary\" role=\"status\"><span class=\"visually-hidden\">Loading...</span></div>");
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (!filteredData.Any())
        {
            // Reached when DataSource is absent, when the load returned nothing, or when a search
            // matches no rows.
            builder.OpenElement(61, "tr");
            builder.OpenElement(62, "td");
            builder.AddAttribute(63, "colspan", GetTotalColumns());
            builder.AddAttribute(64, "class", "text-center py-4 text-muted");
            builder.AddMarkupContent(65, "<i class=\"material-icons\" style=\"font-size: 48px;\">inbox</i>\r\n                            ");
            builder.AddMarkupContent(66, "<p class=\"mb-0\">No data available</p>");
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            foreach (var item in GetPagedData())
            {
                builder.OpenElement(67, "tr");
                builder.AddAttribute(68, "class", selectedItems.Contains(item) ? "table-active" : "");
                if (AllowSelection)
                {
                    builder.OpenElement(69, "td");
                    builder.OpenElement(70, "input");
                    builder.AddAttribute(71, "type", "checkbox");
                    builder.AddAttribute(72, "checked", selectedItems.Contains(item));
                    // The handler ignores the event payload and toggles by item, so the box's
                    // state comes from selectedItems on the next render.
                    builder.AddAttribute(73, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => ToggleSelection(item)));
                    builder.CloseElement();
                    builder.CloseElement();
                }

                foreach (var column in GetVisibleColumns())
                {
                    builder.OpenElement(74, "td");
                    // Cells show the result of GetPropertyValue, so FormatAttribute formatting
                    // applies here just as it does in the CSV.
                    builder.AddContent(75, GetPropertyValue(item, column.PropertyName));
                    builder.CloseElement();
                }

                if (AllowEdit || AllowDelete)
                {
                    builder.OpenElement(76, "td");
                    if (AllowEdit)
                    {
                        builder.OpenElement(77, "button");
                        builder.AddAttribute(78, "class", "btn btn-sm btn-outline-primary me-1");
                        builder.AddAttribute(79, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleEdit(item)));
                        builder.AddMarkupContent(80, "<i class=\"material-icons align-middle\" style=\"font-size: 16px;\">edit</i>");
                        builder.CloseElement();
                    }
                    if (AllowDelete)
                    {
                        builder.OpenElement(81, "button");
                        builder.AddAttribute(82, "class", "btn btn-sm btn-outline-danger");
                        builder.AddAttribute(83, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleDelete(item)));
                        builder.AddMarkupContent(84, "<i class=\"material-icons align-middle\" style=\"font-size: 16px;\">delete</i>");
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Pagination
        if (ShowPagination && totalPages > 1)
        {
            // Shown only when there are at least two pages. Example: page 3 with PageSize 10 and
            // 23 items reads "Showing 21 to 23 of 23 items".
            var totalCount = filteredData.Count();

            builder.OpenElement(85, "div");
            builder.AddAttribute(86, "class", "datagrid-pagination");
            builder.OpenElement(87, "div");
            builder.AddAttribute(88, "class", "pagination-info");
            builder.AddMarkupContent(89, "\r\n                Showing ");
            builder.AddContent(90, (currentPage - 1) * PageSize + 1);
            builder.AddContent(91, " to ");
            builder.AddContent(92, Math.Min(currentPage * PageSize, totalCount));
            builder.AddContent(93, " of ");
            builder.AddContent(94, totalCount);
            builder.AddMarkupContent(95, " items\r\n            ");
            builder.CloseElement();
            builder.AddMarkupContent(96, "\r\n            ");

            builder.OpenElement(97, "nav");
            builder.OpenElement(98, "ul");
            builder.AddAttribute(99, "class", "pagination pagination-sm mb-0");

            builder.OpenElement(100, "li");
            builder.AddAttribute(101, "class", "page-item " + (currentPage == 1 ? "disabled" : ""));
            builder.OpenElement(102, "button");
            builder.AddAttribute(103, "class", "page-link");
            builder.AddAttribute(104, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangePage(currentPage - 1)));
            builder.AddAttribute(105, "disabled", currentPage == 1);
            builder.AddMarkupContent(106, "\r\n                            Previous\r\n                        ");
            builder.CloseElement();
            builder.CloseElement();

            for (int page = 1; page <= totalPages; page++)
            {
                // A per-iteration copy is needed because a for loop shares one page variable.
                // Without it, every button's lambda would see totalPages + 1 after the loop ends.
                var pageNum = page;
                builder.OpenElement(107, "li");
                builder.AddAttribute(108, "class", "page-item " + (currentPage == pageNum ? "active" : ""));
                builder.OpenElement(109, "button");
                builder.AddAttribute(110, "class", "page-link");
                builder.AddAttribute(111, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangePage(pageNum)));
                builder.AddContent(112, pageNum);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(113, "li");
            builder.AddAttribute(114, "class", "page-item " + (currentPage == totalPages ? "disabled" : ""));
            builder.OpenElement(115, "button");
            builder.AddAttribute(116, "class", "page-link");
            builder.AddAttribute(117, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangePage(currentPage + 1)));
            builder.AddAttribute(118, "disabled", currentPage == totalPages);
            builder.AddMarkupContent(119, "\r\n                            Next\r\n                        ");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
