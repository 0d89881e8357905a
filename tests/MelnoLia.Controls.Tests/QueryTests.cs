/*
 * Runs queries over a four-person array through SsEnumerableDataSource, using a list definition
 * read by reflection from Person, and checks filtering, sorting, paging, the issues reported for
 * bad input, value coercion and query-string encoding. Filter and Run block on QueryAsync with
 * .Result and return the whole page. The tests expect invalid filters and sorts to be skipped
 * rather than to throw: the page keeps all four rows and lists one SsQueryIssue per bad part, in
 * query order. Two tests switch the current culture to de-DE and restore it in finally, so
 * culture-dependent parsing or formatting would make them fail.
 */
using System.Globalization;
using MelnoLia.Controls.Attributes;
using MelnoLia.Controls.Data;
using MelnoLia.Controls.Providers;
using MelnoLia.Controls.Query;

namespace MelnoLia.Controls.Tests;

public enum Level { Low, High }

public sealed class Person
{
    public string Name { get; set; } = "";
    /// <summary>
    /// The former key 'Years' still addresses Age, and using it is reported as Renamed.
    /// </summary>
    [SsFormerKey("Years")]
    public int Age { get; set; }
    public bool Active { get; set; }
    public Level Level { get; set; }
    /// <summary>
    /// Tag is typed object, so a filter on it has nothing to coerce to and is reported as
    /// InvalidValue.
    /// </summary>
    public object? Tag { get; set; }
}

public class QueryTests
{
    /// <summary>
    /// Two people share Age 25 so that a second sort key has a tie to break, and 'bob' is lower
    /// case to test case handling.
    /// </summary>
    private static readonly Person[] People =
    [
        new() { Name = "Ann", Age = 30, Active = true, Level = Level.High },
        new() { Name = "bob", Age = 25, Active = false, Level = Level.Low },
        new() { Name = "Cid", Age = 40, Active = true, Level = Level.Low },
        new() { Name = "Dee", Age = 25, Active = true, Level = Level.High },
    ];

    private static SsDataPage<Person> Run(SsQuery query)
        => new SsEnumerableDataSource<Person>(People, ReflectionDefinitionProvider.GetListDefinition(typeof(Person)))
            .QueryAsync(query, CancellationToken.None).Result;

    /// <summary>
    /// No sort, skip 0 and take int.MaxValue return every match in array order.
    /// </summary>
    private static SsDataPage<Person> Filter(string key, SsFilterOperator op, object? value)
        => Run(new SsQuery([new SsFilter(key, op, value)], [], 0, int.MaxValue));

    private static string Names(SsDataPage<Person> page) => string.Join(",", page.Items.Select(p => p.Name));

    /// <summary>
    /// Values arrive as strings and must be coerced to int for Age. For example, LessOrEqual 30
    /// keeps Ann (30), bob (25) and Dee (25).
    /// </summary>
    [Theory]
    [InlineData(SsFilterOperator.Equals, "25", "bob,Dee")]
    [InlineData(SsFilterOperator.NotEquals, "25", "Ann,Cid")]
    [InlineData(SsFilterOperator.GreaterThan, "25", "Ann,Cid")]
    [InlineData(SsFilterOperator.GreaterOrEqual, "30", "Ann,Cid")]
    [InlineData(SsFilterOperator.LessThan, "30", "bob,Dee")]
    [InlineData(SsFilterOperator.LessOrEqual, "30", "Ann,bob,Dee")]
    public void Each_operator_compares_the_coerced_value(SsFilterOperator op, string value, string expected)
    {
        var page = Filter("Age", op, value);
        Assert.Equal(expected, Names(page));
        // A clean query reports Issues as null, not as an empty list.
        Assert.Null(page.Issues);
    }

    [Fact]
    public void Contains_is_a_case_insensitive_substring_on_strings_only()
    {
        // Both the key 'name' and the value 'OB' match regardless of case, so only 'bob' passes.
        Assert.Equal("bob", Names(Filter("name", SsFilterOperator.Contains, "OB")));

        // Contains on an int field is reported as InvalidValue and skipped, so all four rows
        // remain.
        var onNumber = Filter("Age", SsFilterOperator.Contains, "2");
        Assert.Equal(4, onNumber.TotalCount);
        Assert.Equal(new SsQueryIssue("Age", SsQueryPart.Filter, SsQueryIssueKind.InvalidValue), Assert.Single(onNumber.Issues!));
    }

    [Fact]
    public void Bad_keys_and_values_are_reported_and_skipped()
    {
        // Three bad filters (text 'old' for an int, an unknown key, a field typed object) and one
        // sort on an unknown key.
        var page = Run(new SsQuery(
            [new SsFilter("Age", SsFilterOperator.Equals, "old"), new SsFilter("Nope", SsFilterOperator.Equals, "x"), new SsFilter("Tag", SsFilterOperator.Equals, "x")],
            [new SsSort("Gone", false)], 0, int.MaxValue));

        Assert.Equal(4, page.TotalCount);
        Assert.Equal(
            [
                new SsQueryIssue("Age", SsQueryPart.Filter, SsQueryIssueKind.InvalidValue),
                new SsQueryIssue("Nope", SsQueryPart.Filter, SsQueryIssueKind.UnknownField),
                new SsQueryIssue("Tag", SsQueryPart.Filter, SsQueryIssueKind.InvalidValue),
                new SsQueryIssue("Gone", SsQueryPart.Sort, SsQueryIssueKind.UnknownField),
            ],
            page.Issues!);
    }

    [Fact]
    public void A_former_key_still_filters_and_reports_the_current_key()
    {
        // The value 35 is a boxed int rather than text, and 'Years' resolves to Age, so only Cid
        // at 40 passes.
        var page = Filter("Years", SsFilterOperator.GreaterThan, 35);

        Assert.Equal("Cid", Names(page));
        Assert.Equal(new SsQueryIssue("Years", SsQueryPart.Filter, SsQueryIssueKind.Renamed, "Age"), Assert.Single(page.Issues!));
    }

    [Fact]
    public void Sorts_chain_and_paging_clamps_but_keeps_the_full_count()
    {
        // Age ascending, then Name descending among the 25s. Dee comes before bob, so names are
        // not compared by ordinal code points, which would put lower-case bob above Dee.
        var sorts = new List<SsSort> { new("Age", false), new("Name", true) };
        Assert.Equal("Dee,bob,Ann,Cid", Names(Run(new SsQuery([], sorts, 0, int.MaxValue))));

        // Skip 1 and take 2 from Dee,bob,Ann,Cid leave bob and Ann, while TotalCount still counts
        // every row before paging.
        var page = Run(new SsQuery([], sorts, 1, 2));
        Assert.Equal("bob,Ann", Names(page));
        Assert.Equal(4, page.TotalCount);

        // A negative skip and take are clamped rather than thrown on: take -1 yields no rows, and
        // the total is still 4.
        var clamped = Run(new SsQuery([], sorts, -5, -1));
        Assert.Empty(clamped.Items);
        Assert.Equal(4, clamped.TotalCount);
    }

    [Fact]
    public void TryCoerceValue_reads_each_supported_type_invariantly()
    {
        // The inputs cover text, boxed numbers, a DateTime converted to DateOnly, and a
        // JsonElement holding a string.
        var cases = new (object Raw, Type Type, object Expected)[]
        {
            ("42", typeof(int), 42),
            ("1.5", typeof(decimal), 1.5m),
            (7, typeof(long), 7L),
            (" true ", typeof(bool), true),
            ("high", typeof(Level), Level.High),
            ("2026-12-14", typeof(DateTime), new DateTime(2026, 12, 14)),
            ("2026-12-14", typeof(DateOnly), new DateOnly(2026, 12, 14)),
            (new DateTime(2026, 1, 2), typeof(DateOnly), new DateOnly(2026, 1, 2)),
            ("2026-12-14T10:00:00+02:00", typeof(DateTimeOffset), new DateTimeOffset(2026, 12, 14, 10, 0, 0, TimeSpan.FromHours(2))),
            ("0f8fad5b-d9cb-469f-a165-70867728950e", typeof(Guid), Guid.Parse("0f8fad5b-d9cb-469f-a165-70867728950e")),
            (12.5m, typeof(string), "12.5"),
            (System.Text.Json.JsonDocument.Parse("\"30\"").RootElement, typeof(int), 30),
        };
        var saved = CultureInfo.CurrentCulture;
        // de-DE uses a decimal comma, so '1.5' would be misread if the current culture were used.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            foreach (var (raw, type, expected) in cases)
            {
                Assert.True(SsQueryable.TryCoerceValue(raw, type, out var coerced), $"{raw} as {type.Name}");
                Assert.Equal(expected, coerced);
            }
        }
        finally { CultureInfo.CurrentCulture = saved; }

        // Numeric text is rejected for an enum, and a value past int's range fails instead of
        // wrapping around.
        Assert.False(SsQueryable.TryCoerceValue("1", typeof(Level), out _));
        Assert.False(SsQueryable.TryCoerceValue("abc", typeof(int), out _));
        Assert.False(SsQueryable.TryCoerceValue("99999999999", typeof(int), out _));
        Assert.False(SsQueryable.TryCoerceValue("x", typeof(Guid), out _));
    }

    [Fact]
    public void Encode_escapes_values_in_invariant_culture_and_is_empty_for_nothing()
    {
        // A query with nothing in it encodes to an empty string.
        Assert.Equal("", SsQueryString.Encode(SsQuery.All));

        var saved = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            // Each filter becomes key:Operator:value with ':' escaped as %3A, '&' as %26 and space
            // as %20; a descending sort adds ' desc', and skip and take come last.
            var query = new SsQuery(
                [new SsFilter("Price", SsFilterOperator.GreaterThan, 1.5m), new SsFilter("Name", SsFilterOperator.Contains, "a&b c")],
                [new SsSort("Age", true), new SsSort("Name", false)], 20, 10);
            Assert.Equal(
                "filter=Price%3AGreaterThan%3A1.5&filter=Name%3AContains%3Aa%26b%20c&sort=Age%20desc&sort=Name&skip=20&take=10",
                SsQueryString.Encode(query));
        }
        finally { CultureInfo.CurrentCulture = saved; }
    }
}
