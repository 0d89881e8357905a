/*
 * Tests definitions built by reflection from `Ledger`, definition validation and cloning, and view
 * saving through browser `localStorage`. Storage is mimicked by bUnit's JS interop, whose recorded
 * calls show the key and what was written.
 */
using MelnoLia.Controls.Attributes;
using MelnoLia.Controls.Models;
using MelnoLia.Controls.Models.Schema;
using MelnoLia.Controls.Providers;
using MelnoLia.Controls.Services;
using MelnoLia.Globalization;
using DisplayAttribute = MelnoLia.Controls.Attributes.DisplayAttribute;

namespace MelnoLia.Controls.Tests;

public sealed class Ledger
{
    /// <summary>
    /// `Order = 1` is expected to put `Amount` first among the columns. Its label default and
    /// resource key come from here, and both former keys are kept in order.
    /// </summary>
    [Display(Name = "Amount due", Order = 1, ResourceKey = "Amount")]
    [Money(CodeFrom = nameof(Ccy)), SsFormerKey("Due"), SsFormerKey("Owed")]
    public decimal Amount { get; set; }
    /// <summary>
    /// Expected to be hidden even without `[Hidden]`; it is the column that `Amount`'s `CodeFrom`
    /// names.
    /// </summary>
    public string Ccy { get; set; } = "";
    public DateOnly On { get; set; }
    /// <summary>
    /// Expected to become a `Select` column.
    /// </summary>
    public Level Level { get; set; }
    public bool Done { get; set; }
    public double Rate { get; set; }
    /// <summary>
    /// `[Hidden]` keeps the column but makes it invisible; its format string is still read.
    /// </summary>
    [Format("N1"), Hidden]
    public double Score { get; set; }
    [ControlPlugin("badge")]
    public int Lines { get; set; }
    /// <summary>
    /// A `Money` typed property is expected to give a `Money` column without any attribute.
    /// </summary>
    public Money Price { get; set; }
    /// <summary>
    /// Unlike `[Hidden]`, this leaves the property out of the columns altogether.
    /// </summary>
    [Display(AutoGenerateField = false)]
    public string Skip { get; set; } = "";
}

public class DefinitionTests : BunitContext
{
    /// <summary>
    /// A minimal column whose label default is its own key; currency settings are set only when
    /// given.
    /// </summary>
    private static SsColumnDefinition Column(string key, SsFieldKind kind = SsFieldKind.Text, string? code = null, string? codeKey = null)
        => new() { Key = key, Label = new SsLocalizedString { Default = key }, Kind = kind, CurrencyCode = code, CurrencyCodeKey = codeKey };

    [Fact]
    public void Reflection_definition_reads_kinds_visibility_order_and_former_keys()
    {
        var definition = ReflectionDefinitionProvider.GetListDefinition(typeof(Ledger));
        var columns = definition.Columns;

        Assert.Equal("Ledger", definition.EntityKey);
        Assert.Equal("Amount", columns[0].Key);
        Assert.Equal(("Amount due", "Amount", SsFieldKind.Money, "Ccy"), (columns[0].Label.Default, columns[0].Label.ResourceKey, columns[0].Kind, columns[0].CurrencyCodeKey));
        Assert.Equal(["Due", "Owed"], columns[0].FormerKeys!);
        Assert.DoesNotContain(columns, c => c.Key == "Skip");

        var byKey = columns.ToDictionary(c => c.Key);
        Assert.Equal(
            [SsFieldKind.Date, SsFieldKind.Select, SsFieldKind.Boolean, SsFieldKind.Number, SsFieldKind.Custom, SsFieldKind.Money],
            new[] { "On", "Level", "Done", "Rate", "Lines", "Price" }.Select(k => byKey[k].Kind));
        Assert.Equal((false, false, true), (byKey["Ccy"].Visible, byKey["Score"].Visible, byKey["Rate"].Visible));
        Assert.Equal(("N1", "badge"), (byKey["Score"].FormatString, byKey["Lines"].PluginName));
        // The accessor reads the property from a row and returns it boxed, here 2.5.
        Assert.Equal(2.5, byKey["Rate"].ValueAccessor!(new Ledger { Rate = 2.5 }));
    }

    [Fact]
    public void Validate_refuses_duplicate_keys_and_money_without_a_currency()
    {
        SsListDefinition List(params SsColumnDefinition[] columns) => new() { EntityKey = "L", Columns = columns.ToList() };

        // Each failing definition is checked by a phrase in the exception message: a repeated key,
        // a money column with no currency at all, and a `CurrencyCodeKey` naming a missing column.
        Assert.Contains("duplicate column key 'A'", Assert.Throws<SsDefinitionException>(() => List(Column("A"), Column("A")).Validate()).Message);
        Assert.Contains("needs CurrencyCode", Assert.Throws<SsDefinitionException>(() => List(Column("M", SsFieldKind.Money)).Validate()).Message);
        Assert.Contains("no matching column", Assert.Throws<SsDefinitionException>(() => List(Column("M", SsFieldKind.Money, codeKey: "Ccy")).Validate()).Message);

        // Passes because "Ccy" exists as a column and "N" has a fixed code.
        List(Column("M", SsFieldKind.Money, codeKey: "Ccy"), Column("Ccy"), Column("N", SsFieldKind.Money, code: "EUR")).Validate();
    }

    [Fact]
    public void Clone_leaves_the_callers_columns_untouched()
    {
        var original = new SsListDefinition { EntityKey = "L", Columns = [Column("A"), Column("B")] };
        var copy = original.Clone();
        copy.Columns[0].Visible = false;
        copy.Columns[1].Order = 9;
        // Reversing the copy's list must not reorder the original, so `Clone` needs its own list
        // as well as its own columns.
        copy.Columns.Reverse();

        Assert.Equal(["A", "B"], original.Columns.Select(c => c.Key));
        Assert.True(original.Columns[0].Visible);
        Assert.Equal(0, original.Columns[1].Order);
    }

    [Fact]
    public async Task View_persistence_saves_replaces_deletes_and_keeps_one_default()
    {
        // Loose mode answers unplanned JS calls with default values, so storage starts with no
        // views.
        JSInterop.Mode = JSRuntimeMode.Loose;
        var service = new ViewPersistenceService(JSInterop.JSRuntime);
        var first = new ViewDefinition { Name = "First", EntityKey = "E" };
        var second = new ViewDefinition { Name = "Second", EntityKey = "E", IsDefault = true };
        await service.SaveViewAsync(first);
        await service.SaveViewAsync(second);
        // A save with an existing `Id` replaces that view. The expected order puts the replacement
        // after "Second".
        await service.SaveViewAsync(new ViewDefinition { Id = first.Id, Name = "First again", EntityKey = "E" });

        Assert.Equal(["Second", "First again"], (await service.GetViewsAsync("E")).Select(v => v.Name));
        // Views are stored per entity under "melnolia_views_" plus the entity key.
        Assert.Equal("melnolia_views_E", JSInterop.Invocations["localStorage.setItem"][^1].Arguments[0]);

        await service.SetDefaultViewAsync("E", first.Id);
        Assert.Equal("First again", (await service.GetDefaultViewAsync("E"))!.Name);
        // Making "First again" the default must clear the flag that "Second" had.
        Assert.Single(await service.GetViewsAsync("E"), v => v.IsDefault);

        await service.DeleteViewAsync("E", first.Id);
        // Deleting the default view leaves no default rather than promoting another.
        Assert.Null(await service.GetDefaultViewAsync("E"));
        Assert.Equal("Second", Assert.Single(await service.GetViewsAsync("E")).Name);
    }

    [Fact]
    public async Task View_persistence_reads_storage_and_round_trips_exports()
    {
        var stored = new ViewDefinition { Name = "Stored", EntityKey = "S", Sorts = [new() { PropertyName = "Age", Descending = true }] };
        var service = new ViewPersistenceService(JSInterop.JSRuntime);
        // In strict mode this answer is given only for the "S" key.
        JSInterop.Setup<string>("localStorage.getItem", "melnolia_views_S").SetResult(System.Text.Json.JsonSerializer.Serialize(new[] { stored }));

        Assert.Equal("Stored", Assert.Single(await service.GetViewsAsync("S")).Name);

        var imported = service.ImportView(service.ExportView(stored))!;
        Assert.Equal((stored.Id, "Stored", "Age", true), (imported.Id, imported.Name, imported.Sorts![0].PropertyName, imported.Sorts[0].Descending));
        // Text that is not valid JSON imports as null instead of throwing.
        Assert.Null(service.ImportView("{not json"));

        // Storage that cannot be read is not written over with the empty list in its place.
        JSInterop.Setup<string>("localStorage.getItem", "melnolia_views_B").SetResult("{not json");
        // A catch-all setup records any write instead of throwing on it. The next check can then
        // prove that no write happened after the stored text failed to parse.
        JSInterop.SetupVoid("localStorage.setItem", _ => true);
        await service.SaveViewAsync(new ViewDefinition { Name = "New", EntityKey = "B" });
        Assert.Empty(JSInterop.Invocations["localStorage.setItem"]);
    }
}
