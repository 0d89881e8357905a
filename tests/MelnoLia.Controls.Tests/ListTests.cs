/*
 * Covers the list components DataGrid, DynamicList, SsDynamicList and SsAdaptiveList, plus
 * SsHttpDataSource, over in-memory lists, a delayed query source and a canned HTTP handler. Saved
 * views pass through JS interop: tests seed them with a localStorage.getItem result and read what
 * localStorage.setItem stored under "melnolia_views_" plus the entity key. AwaitingSource records
 * every SsQuery it receives. Tests can therefore check the sorts, skips and filters the list sent,
 * not only the rows it drew. BadgePlugin draws plugin cells once it is registered in the
 * PluginRegistry service before rendering.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Bunit.TestDoubles;
using MelnoLia.Controls.Attributes;
using MelnoLia.Controls.Components;
using MelnoLia.Controls.Components.DynamicList;
using MelnoLia.Controls.Data;
using MelnoLia.Controls.Interfaces;
using MelnoLia.Controls.Models;
using MelnoLia.Controls.Models.Schema;
using MelnoLia.Controls.Query;
using MelnoLia.Controls.Services;
using MelnoLia.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace MelnoLia.Controls.Tests;

/// <summary>
/// Total takes its currency from Code, which defaults to GBP. Lines is drawn through the list
/// plugin named "badge".
/// </summary>
public sealed class Invoice
{
    public string Customer { get; set; } = "";
    [Money(CodeFrom = nameof(Code))]
    public decimal Total { get; set; }
    public string Code { get; set; } = "GBP";
    public bool Paid { get; set; }
    [ControlPlugin("badge")]
    public int Lines { get; set; }
}

/// <summary>
/// Name matches the key in the ControlPlugin attribute on Invoice.Lines. The cell is raw markup
/// showing property name and value, such as "Lines=3".
/// </summary>
public sealed class BadgePlugin : IListControlPlugin
{
    public string Name => "badge";
    public RenderFragment Render(object value, ColumnContext context)
        => b => b.AddMarkupContent(0, $"<b class=\"badge\">{context.PropertyName}={value}</b>");
}

/// <summary>An IDataSource over a list, as a DataGrid caller supplies one.</summary>
public sealed class ListSource<T>(List<T> items) : IDataSource<T>
{
    /// <summary>
    /// Hands the grid the whole list; CountAsync gives its full size, which the pager text reports,
    /// 12 in the DataGrid test.
    /// </summary>
    public Task<IQueryable<T>> LoadAsync() => Task.FromResult(items.AsQueryable());
    public Task<int> CountAsync() => Task.FromResult(items.Count);
}

/// <summary>An ISsDataSource that awaits before answering, as a remote source does.</summary>
public sealed class AwaitingSource(List<Person> people) : ISsDataSource<Person>
{
    /// <summary>
    /// Each query is recorded before the delay and the failure check, so failed calls appear here
    /// too, in call order.
    /// </summary>
    public List<SsQuery> Queries { get; } = new();
    public bool Fail { get; set; }

    public async Task<SsDataPage<Person>> QueryAsync(SsQuery query, CancellationToken ct)
    {
        Queries.Add(query);
        // The delay makes results arrive after an await, as from a remote call, which is why the
        // tests wait for rows with WaitForAssertion.
        await Task.Delay(5, ct);
        if (Fail) throw new HttpRequestException("down");
        // Filtering, sorting and paging are done by a new SsEnumerableDataSource over the list,
        // built with Person's reflected list definition.
        return await new SsEnumerableDataSource<Person>(people, Providers.ReflectionDefinitionProvider.GetListDefinition(typeof(Person))).QueryAsync(query, ct);
    }
}


/// <summary>Answers every request with one planned response and keeps the request URLs.</summary>
public sealed class PlannedHandler(HttpStatusCode status, string body) : HttpMessageHandler
{
    public List<HttpRequestMessage> Requests { get; } = new();

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        // The request is kept before the response is built; every call gets the same status and a
        // UTF-8 JSON body.
        Requests.Add(request);
        return Task.FromResult(new HttpResponseMessage(status) { Content = new StringContent(body, Encoding.UTF8, "application/json") });
    }
}

public class ListTests : TestHost
{
    /// <summary>
    /// Names run P01 upward; Age is 20 + i % 7, so 20 to 26; even i is Active. For i = 12 that
    /// gives P12, 25, True, the exported CSV row.
    /// </summary>
    private static List<Person> People(int count) => Enumerable.Range(1, count)
        .Select(i => new Person { Name = $"P{i:00}", Age = 20 + i % 7, Active = i % 2 == 0 }).ToList();

    /// <summary>
    /// Reads the text of the first column's data cells in row order.
    /// </summary>
    private static IEnumerable<string> FirstCells(IRenderedComponent<IComponent> cut)
        => cut.FindAll("tr.rz-data-row td:first-child .rz-cell-data").Select(e => e.TextContent);

    [Fact]
    public async Task DataGrid_searches_sorts_selects_and_exports_the_filtered_rows()
    {
        var people = People(12);
        List<Person>? selected = null;
        Person? edited = null;
        var cut = Render<DataGrid<Person>>(p => p
            .Add(x => x.DataSource, new ListSource<Person>(people))
            .Add(x => x.Title, "People")
            .Add(x => x.OnEdit, (Person x) => edited = x)
            .Add(x => x.OnSelectionChanged, (List<Person> s) => selected = s));

        // 12 rows at 10 per page leave 10 on the first page.
        Assert.Equal(10, cut.FindAll("tbody tr").Count);
        Assert.Contains("Showing 1 to 10 of 12 items", cut.Find(".pagination-info").TextContent);

        // The search runs on KeyUp after Input. "P1" matches only P10 to P12, because "P01" does
        // not contain "P1". Names sit in the second cell.
        cut.Find(".search-box input").Input("P1");
        cut.Find(".search-box input").KeyUp();
        Assert.Equal(["P10", "P11", "P12"], cut.FindAll("tbody tr td:nth-child(2)").Select(td => td.TextContent));

        // Two clicks on the Name header turn the sort to descending.
        cut.FindAll("thead th").First(th => th.TextContent.StartsWith("Name")).Click();
        cut.FindAll("thead th").First(th => th.TextContent.StartsWith("Name")).Click();
        Assert.Equal(["P12", "P11", "P10"], cut.FindAll("tbody tr td:nth-child(2)").Select(td => td.TextContent));

        // The header checkbox selects all three filtered rows.
        cut.Find("thead input[type=checkbox]").Click();
        Assert.Equal(3, selected!.Count);
        // The first edit button belongs to P12, now the top row after the descending sort.
        cut.FindAll("tbody button.btn-outline-primary")[0].Click();
        Assert.Equal("P12", edited!.Name);

        // The second toolbar button exports CSV through melnoLiaDownloadFile, with the file
        // content as base64 in the third argument.
        await cut.FindAll(".toolbar-actions button")[1].ClickAsync();
        var call = JSInterop.Invocations["melnoLiaDownloadFile"].Single();
        Assert.Equal("text/csv", call.Arguments[1]);
        var csv = Encoding.UTF8.GetString(Convert.FromBase64String((string)call.Arguments[2]!)).Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        // One header plus the three filtered rows, in sorted order, make four lines. The empty Tag
        // is written as a quoted empty string.
        Assert.Equal(["Name,Age,Active,Level,Tag", "P12,25,True,Low,\"\""], csv[..2]);
        Assert.Equal(4, csv.Length);
    }

    [Fact]
    public async Task DynamicList_draws_plugin_cells_and_creates_a_view_through_the_settings_panel()
    {
        // The plugin is registered before rendering so the Lines column finds it.
        Services.GetRequiredService<PluginRegistry>().RegisterListPlugin(new BadgePlugin());
        var invoices = new List<Invoice> { new() { Customer = "Acme", Total = 10m, Lines = 3 }, new() { Customer = "Beta", Total = 20m, Lines = 1 } };
        var cut = Render<DynamicList<Invoice>>(p => p.Add(x => x.Data, invoices).Add(x => x.EntityKey, "invoices"));

        Assert.Equal("Lines=3", cut.Find("b.badge").TextContent);
        var customer = cut.FindAll("th").First(th => th.TextContent.Contains("Customer"));
        // The Customer column index is read from its header, not assumed. Cells use index + 1
        // because nth-child counts from one.
        var column = customer.GetAttribute("data-column-index");
        // The first header click sorts ascending, putting Acme first. The second sorts descending,
        // putting Beta first.
        cut.Find($"th[data-column-index='{column}'] > div").Click();
        cut.WaitForAssertion(() => Assert.Equal("Acme", cut.Find($"tr.rz-data-row td:nth-child({int.Parse(column!) + 1}) .rz-cell-data").TextContent));
        cut.Find($"th[data-column-index='{column}'] > div").Click();
        cut.WaitForAssertion(() => Assert.Equal("Beta", cut.Find($"tr.rz-data-row td:nth-child({int.Parse(column!) + 1}) .rz-cell-data").TextContent));

        // The header action button opens the settings panel, where a view is created, named "Mine"
        // and saved from the footer.
        await cut.Find(".dynamiclist-header-actions button").ClickAsync();
        await cut.WaitForElement(".settings-panel").QuerySelectorAll("button").First(b => b.TextContent.Contains("Create New View")).ClickAsync();
        await cut.WaitForElement(".view-manager-dialog input").ChangeAsync("Mine");
        await cut.FindAll(".view-manager-footer button").Last().ClickAsync();

        // Saving writes exactly once, under "melnolia_views_" plus the entity key, as a JSON list
        // of views.
        var saved = JSInterop.Invocations["localStorage.setItem"].Single();
        Assert.Equal("melnolia_views_invoices", saved.Arguments[0]);
        var views = JsonSerializer.Deserialize<List<ViewDefinition>>((string)saved.Arguments[1]!)!;
        Assert.Equal("Mine", Assert.Single(views).Name);
        Assert.Equal("invoices", views[0].EntityKey);
    }

    [Fact]
    public async Task DynamicList_settings_panel_hides_a_column_imports_a_view_and_deletes_it()
    {
        var invoices = new List<Invoice> { new() { Customer = "Acme" } };
        var imported = new ViewDefinition { Name = "Imported", EntityKey = "other", Columns = [new() { PropertyName = "Customer", Visible = false }] };
        // Import View's eval call, whose script begins with "new Promise", is answered with the
        // serialized view.
        JSInterop.Setup<string>("eval", inv => ((string)inv.Arguments[0]!).TrimStart().StartsWith("new Promise"))
            .SetResult(JsonSerializer.Serialize(imported));
        var cut = Render<DynamicList<Invoice>>(p => p.Add(x => x.Data, invoices).Add(x => x.EntityKey, "inv2"));

        await cut.Find(".dynamiclist-header-actions button").ClickAsync();
        // Clicking a column's label in the settings panel hides that column from the grid headers.
        await cut.WaitForElements(".column-item label").First(l => l.TextContent.Trim() == "Customer").ClickAsync();
        cut.WaitForAssertion(() => Assert.DoesNotContain(cut.FindAll("th .rz-column-title"), th => th.TextContent == "Customer"));

        await cut.FindAll(".settings-panel button").First(b => b.TextContent.Contains("Import View")).ClickAsync();
        var views = JsonSerializer.Deserialize<List<ViewDefinition>>((string)JSInterop.Invocations["localStorage.setItem"].Single().Arguments[1]!)!;
        Assert.Equal("Imported", Assert.Single(views).Name);
        // The imported view is stored under a new Id, not the one it came with.
        Assert.NotEqual(imported.Id, views[0].Id);

        // A second click on the same label shows the column again.
        await cut.FindAll(".column-item label").First(l => l.TextContent.Trim() == "Customer").ClickAsync();
        cut.WaitForAssertion(() => Assert.Contains(cut.FindAll("th .rz-column-title"), th => th.TextContent == "Customer"));
        await cut.FindAll(".settings-panel button").First(b => b.TextContent.Contains("Delete View")).ClickAsync();
        // Deleting the only view leaves an empty JSON array in storage.
        Assert.Equal("[]", JSInterop.Invocations["localStorage.setItem"][^1].Arguments[1]);
    }

    [Fact]
    public void SsDynamicList_sorts_flips_and_pages_through_the_grid_under_a_views_filter()
    {
        // A default view filtering Age > 20 is seeded for the Person key. People(30) has four rows
        // aged 20 (i = 7, 14, 21, 28), leaving 26 rows.
        var view = new ViewDefinition { Name = "Older", EntityKey = nameof(Person), IsDefault = true, Filters = [new() { PropertyName = "Age", Operator = "gt", Value = "20" }] };
        JSInterop.Setup<string>("localStorage.getItem", "melnolia_views_Person").SetResult(JsonSerializer.Serialize(new[] { view }));
        var source = new AwaitingSource(People(30));
        var cut = Render<SsDynamicList<Person>>(p => p.Add(x => x.DataSource, source));
        // 26 matching rows at 25 per page fill the first page.
        cut.WaitForAssertion(() => Assert.Equal(25, cut.FindAll("tr.rz-data-row").Count));

        // Column 1 is Age. The first click asks for ascending (Descending false), the second for
        // descending.
        cut.Find("th[data-column-index='1'] > div").Click();
        cut.WaitForAssertion(() => Assert.Equal(new SsSort("Age", false), Assert.Single(source.Queries[^1].Sorts)));
        cut.Find("th[data-column-index='1'] > div").Click();
        cut.WaitForAssertion(() => Assert.Equal(new SsSort("Age", true), Assert.Single(source.Queries[^1].Sorts)));
        // Descending, the first row is P06, the first of the age-26 rows (i = 6, 13, 20, 27), so
        // ties keep source order.
        cut.WaitForAssertion(() => Assert.Equal("P06", FirstCells(cut).First()));

        cut.Find("button.rz-pager-next").Click();
        // The next page asks for Skip 25, which leaves one of the 26 rows and keeps the descending
        // Age sort.
        cut.WaitForAssertion(() => Assert.Equal(25, source.Queries[^1].Skip));
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll("tr.rz-data-row")));
        Assert.Equal(new SsSort("Age", true), Assert.Single(source.Queries[^1].Sorts));
        // Every query, the first one included, carried the view's single Age filter.
        Assert.All(source.Queries, q => Assert.Equal("Age", Assert.Single(q.Filters).Key));
    }

    [Fact]
    public void SsDynamicList_without_paging_keeps_every_row_after_a_header_sort()
    {
        var definition = Providers.ReflectionDefinitionProvider.GetListDefinition(typeof(Person));
        var source = new AwaitingSource(People(30));
        // Paging is turned off, so all 30 rows render and a header sort still returns all 30.
        var cut = Render<SsDynamicList<Person>>(p => p.Add(x => x.DataSource, source).Add(x => x.Definition,
            new SsListDefinition { EntityKey = definition.EntityKey, Columns = definition.Columns, Capabilities = new() { AllowPaging = false } }));
        cut.WaitForAssertion(() => Assert.Equal(30, cut.FindAll("tr.rz-data-row").Count));

        cut.Find("th[data-column-index='1'] > div").Click();
        cut.WaitForAssertion(() => Assert.Single(source.Queries[^1].Sorts));
        cut.WaitForAssertion(() => Assert.Equal(30, cut.FindAll("tr.rz-data-row").Count));
    }

    [Fact]
    public async Task SsDynamicList_reports_a_saved_view_with_an_unknown_key_and_resets_it()
    {
        // The filter names a column that does not exist, and the sort uses "Years", which the list
        // reports as renamed to "Age".
        var view = new ViewDefinition
        {
            Name = "Old", EntityKey = nameof(Person), IsDefault = true,
            Filters = [new() { PropertyName = "Nope", Operator = "eq", Value = "x" }],
            Sorts = [new() { PropertyName = "Years", Descending = true }],
        };
        JSInterop.Setup<string>("localStorage.getItem", "melnolia_views_Person").SetResult(JsonSerializer.Serialize(new[] { view }));
        var cut = Render<SsDynamicList<Person>>(p => p.Add(x => x.Data, People(3)));

        var panel = cut.Find(".ss-dynamic-list__issues");
        Assert.Contains("Parts of this view could not be applied.", panel.TextContent);
        Assert.Contains("The filter on 'Nope' was skipped: no such column.", panel.TextContent);
        Assert.Contains("'Years' is now 'Age'.", panel.TextContent);

        cut.Find(".ss-dynamic-list__settings-btn").Click();
        // The settings panel marks two view rows as having issues, one of them as renamed.
        Assert.Equal(2, cut.FindAll(".ss-view-row--issue").Count);
        Assert.Single(cut.FindAll(".ss-view-row--renamed"));

        // Resetting clears the issues panel.
        await cut.Find(".ss-dynamic-list__issues-reset").ClickAsync();
        Assert.Empty(cut.FindAll(".ss-dynamic-list__issues"));
    }

    [Fact]
    public async Task SsDynamicList_saves_selects_defaults_and_deletes_views()
    {
        var cut = Render<SsDynamicList<Person>>(p => p.Add(x => x.Data, People(3)));
        cut.Find(".ss-dynamic-list__settings-btn").Click();
        cut.Find(".ss-list-settings__save input").Change("Mine");
        // Saving "Mine" makes it the selected view; the first view-row button then marks it
        // default and stores it with the current Name sort.
        await cut.Find(".ss-list-settings__save button").ClickAsync();

        Assert.Contains("Mine", cut.Find(".ss-dynamic-list__view-select").TextContent);
        await cut.FindAll(".ss-list-settings__view button")[0].ClickAsync();
        var stored = JsonSerializer.Deserialize<List<ViewDefinition>>((string)JSInterop.Invocations["localStorage.setItem"][^1].Arguments[1]!)!;
        Assert.True(Assert.Single(stored).IsDefault);
        Assert.Equal("Name", stored[0].Sorts![0].PropertyName);

        cut.Find(".ss-list-settings__save input").Change("Other");
        await cut.Find(".ss-list-settings__save button").ClickAsync();
        // Saving a second view selects it, the last option, instead of leaving the empty option
        // selected.
        Assert.False(cut.Find(".ss-dynamic-list__view-select option[value='']").HasAttribute("selected"));
        Assert.Equal(cut.Find(".ss-dynamic-list__view-select option:last-child").GetAttribute("value"), cut.Find(".ss-dynamic-list__view-select").GetAttribute("value"));
        // After the view-row button at index 3, the select falls back to the empty option.
        await cut.FindAll(".ss-list-settings__view button")[3].ClickAsync();
        Assert.True(cut.Find(".ss-dynamic-list__view-select option[value='']").HasAttribute("selected"));
        Assert.Equal("", cut.Find(".ss-dynamic-list__view-select").GetAttribute("value"));

        // After the button at index 1, the view select is no longer drawn.
        await cut.FindAll(".ss-list-settings__view button")[1].ClickAsync();
        Assert.Empty(cut.FindAll(".ss-dynamic-list__view-select"));
    }

    [Fact]
    public void SsDynamicList_draws_money_bool_and_plugin_cells_and_converts_to_the_display_currency()
    {
        Services.GetRequiredService<PluginRegistry>().RegisterListPlugin(new BadgePlugin());
        var invoices = new List<Invoice> { new() { Customer = "Acme", Total = 12.5m, Code = "EUR", Paid = true, Lines = 2 } };
        var cut = Render<SsDynamicList<Invoice>>(p => p.Add(x => x.Data, invoices));

        Assert.Equal("Lines=2", cut.Find("b.badge").TextContent);
        Assert.Single(cut.FindAll(".ss-bool--true"));
        // The amount is formatted in its own EUR code, and no approximate amount shows until a
        // display currency is picked.
        Assert.Equal(CurrencyRegistry.Format(new Money(12.5m, "EUR"), System.Globalization.CultureInfo.CurrentCulture), cut.Find("td .ss-money__primary").TextContent);
        Assert.Empty(cut.FindAll(".ss-money__approx"));

        cut.Find(".ss-dynamic-list__currency-select").Change("GBP");
        // After GBP is picked, 12.5 EUR shows as 12.5 / 1.2 GBP, about 10.42, the test host's
        // EUR-to-GBP rate.
        cut.WaitForAssertion(() => Assert.Contains(CurrencyRegistry.Format(new Money(12.5m / 1.2m, "GBP"), System.Globalization.CultureInfo.CurrentCulture), cut.Find("td .ss-money__approx").TextContent));
    }

    [Fact]
    public async Task SsDynamicList_hides_the_currency_picker_without_a_converter_and_shows_cards_that_select()
    {
        // With the NullCurrencyConverter registered, the currency picker is not drawn.
        Services.AddSingleton<ICurrencyConverter, NullCurrencyConverter>();
        Invoice? tapped = null;
        var cut = Render<SsDynamicList<Invoice>>(p => p
            .Add(x => x.Data, new List<Invoice> { new() { Customer = "Acme", Total = 5m } })
            .Add(x => x.OnRowSelected, (Invoice i) => tapped = i));

        Assert.Empty(cut.FindAll(".ss-dynamic-list__currency-select"));
        Assert.Equal("Acme", cut.Find(".ss-adaptive-list__cards .ss-dynamic-list__card-title").TextContent);
        Assert.Single(cut.FindAll(".ss-adaptive-list__cards .ss-dynamic-list__card-money .ss-money"));
        // Clicking a card fires OnRowSelected with that card's item.
        await cut.Find(".ss-adaptive-list__cards .ss-dynamic-list__card").ClickAsync();
        Assert.Equal("Acme", tapped!.Customer);
    }

    [Fact]
    public void SsDynamicList_shows_the_error_panel_and_retries()
    {
        // The source fails until Fail is cleared, so the first load shows the error panel.
        var source = new AwaitingSource(People(3)) { Fail = true };
        var cut = Render<SsDynamicList<Person>>(p => p.Add(x => x.DataSource, source));
        cut.WaitForAssertion(() => Assert.Contains("The list could not be loaded.", cut.Find(".ss-dynamic-list__error").TextContent));

        source.Fail = false;
        cut.Find(".ss-dynamic-list__retry").Click();
        cut.WaitForAssertion(() => Assert.Equal(3, cut.FindAll("tr.rz-data-row").Count));
        // Retry repeats the exact query that failed, by record equality of the last two queries.
        Assert.Equal(source.Queries[^2], source.Queries[^1]);
    }

    [Fact]
    public void SsDynamicList_card_sort_bar_reloads_in_the_chosen_order()
    {
        var source = new AwaitingSource(People(5));
        var cut = Render<SsDynamicList<Person>>(p => p.Add(x => x.DataSource, source));
        // Picking Age in the card sort bar and toggling the direction reloads with Age descending,
        // starting again at Skip 0.
        cut.Find(".ss-adaptive-list__sort-select").Change("Age");
        cut.Find(".ss-adaptive-list__sort-dir").Click();
        cut.WaitForAssertion(() => Assert.Equal(new SsSort("Age", true), Assert.Single(source.Queries[^1].Sorts)));
        Assert.Equal(0, source.Queries[^1].Skip);
    }

    [Fact]
    public async Task SsHttpDataSource_sends_the_encoded_query_and_reads_the_page()
    {
        var handler = new PlannedHandler(HttpStatusCode.OK,
            """{"items":[{"name":"Ann","age":30}],"totalCount":7,"issues":[{"key":"X","part":"Sort","kind":"UnknownField"}]}""");
        // The relative path already carries a query string, so the source's parameters have to be
        // added with "&".
        var source = new SsHttpDataSource<Person>(new HttpClient(handler) { BaseAddress = new Uri("http://127.0.0.1/") }, "api/people?tenant=1");

        // No filters, Age descending, and the two numeric arguments both five, which the request
        // sends as skip=5 and take=5.
        var page = await source.QueryAsync(new SsQuery([], [new SsSort("Age", true)], 5, 5), default);

        // "Age desc" is URL-encoded as Age%20desc and added after tenant=1.
        Assert.Equal("http://127.0.0.1/api/people?tenant=1&sort=Age%20desc&skip=5&take=5", handler.Requests[0].RequestUri!.AbsoluteUri);
        Assert.Equal("Ann", Assert.Single(page.Items).Name);
        Assert.Equal(7, page.TotalCount);
        // The issue's part and kind strings in the body map onto the SsQueryPart and
        // SsQueryIssueKind members.
        Assert.Equal(new SsQueryIssue("X", SsQueryPart.Sort, SsQueryIssueKind.UnknownField), Assert.Single(page.Issues!));

        // A body of "null" yields a page with no items. SsQuery.All adds no parameters, so the URL
        // is the bare path.
        var plain = new PlannedHandler(HttpStatusCode.OK, "null");
        var empty = await new SsHttpDataSource<Person>(new HttpClient(plain) { BaseAddress = new Uri("http://127.0.0.1/") }, "api/people").QueryAsync(SsQuery.All, default);
        Assert.Equal("http://127.0.0.1/api/people", plain.Requests[0].RequestUri!.AbsoluteUri);
        Assert.Empty(empty.Items);
    }

    [Fact]
    public async Task SsDynamicList_over_a_failing_endpoint_shows_the_error_panel()
    {
        var handler = new PlannedHandler(HttpStatusCode.InternalServerError, "{}");
        var source = new SsHttpDataSource<Person>(new HttpClient(handler) { BaseAddress = new Uri("http://127.0.0.1/") }, "api/people");
        // A 500 response surfaces as HttpRequestException from QueryAsync.
        await Assert.ThrowsAsync<HttpRequestException>(() => source.QueryAsync(SsQuery.All, default));

        var cut = Render<SsDynamicList<Person>>(p => p.Add(x => x.DataSource, source));
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll(".ss-dynamic-list__error")));
        // The list's own request included sort=Name, its starting sort, before failing into the
        // error panel.
        Assert.Contains("sort=Name", handler.Requests[^1].RequestUri!.Query);
    }

    [Fact]
    public void SsAdaptiveList_keeps_the_grid_while_loading_and_shows_empty_cards()
    {
        var cut = Render<SsAdaptiveList<Person>>(p => p
            .Add(x => x.Items, Array.Empty<Person>())
            .Add(x => x.IsLoading, true)
            .Add(x => x.GridView, rows => b => b.AddMarkupContent(0, "<table class=\"grid\"></table>"))
            .Add(x => x.CardTemplate, item => b => b.AddContent(0, item.Name)));

        // While loading with no items the grid stays in place, and three skeleton placeholders
        // show.
        Assert.Single(cut.FindAll(".ss-adaptive-list__grid table.grid"));
        Assert.Equal(3, cut.FindAll(".ss-adaptive-list__skeleton").Count);

        // Once loading ends with no items, the empty text replaces the skeletons.
        cut.Render(p => p.Add(x => x.IsLoading, false));
        Assert.Equal("No items to show", cut.Find(".ss-adaptive-list__empty-text").TextContent);

        // With one item, the card list renders it through CardTemplate.
        cut.Render(p => p.Add(x => x.Items, new[] { new Person { Name = "Ann" } }));
        Assert.Equal("Ann", cut.Find(".ss-adaptive-list__card-list").TextContent);
    }
}
