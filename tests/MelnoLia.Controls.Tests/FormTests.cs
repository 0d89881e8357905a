/*
 * Renders the dynamic-form field components and the action button bar through the TestHost base,
 * then checks both the markup and the values each component sends back through its callbacks.
 * Radzen child components are driven by invoking their ValueChanged directly, which skips browser
 * events. Applicant feeds the reflection test, which checks how attributes and property types
 * become field keys, types and JSON configs. Field supplies the definition the rendered-field
 * tests use, so their label and help assertions trace back to it. Each test keeps its state in
 * locals captured by the callbacks.
 */
using System.ComponentModel.DataAnnotations;
using MelnoLia.Controls.Attributes;
using MelnoLia.Controls.Components;
using MelnoLia.Controls.Components.Fields;
using MelnoLia.Controls.Providers;
using MelnoLia.DynamicForms.Abstractions;
using MelnoLia.Globalization;
using Microsoft.Extensions.DependencyInjection;
using Radzen.Blazor;
using DisplayAttribute = MelnoLia.Controls.Attributes.DisplayAttribute;

namespace MelnoLia.Controls.Tests;

/// <summary>
/// Model whose properties cover the attributes and types the reflection provider maps. The expected
/// key list leaves out Secret, marked Hidden, Skipped, which sets AutoGenerateField to false, and
/// Currency, which Budget names as its code source.
/// </summary>
public sealed class Applicant
{
    /// <summary>
    /// This Display is the project's own attribute, through the alias above. Name and Description
    /// are expected to become Label and HelpText, and Required sets IsRequired.
    /// </summary>
    [Required, Display(Name = "Full name", Description = "As on the passport", Order = 1)]
    public string Name { get; set; } = "";
    /// <summary>
    /// Expected to turn into a Number field with the config {"min":18,"max":99}.
    /// </summary>
    [Range(18, 99)]
    public int Age { get; set; }
    /// <summary>
    /// Expected to become a Select whose options are the enum member names, Low then High.
    /// </summary>
    public Level Level { get; set; }
    /// <summary>
    /// A nullable bool is expected to map to a Select with "true" and "false" options, while the
    /// plain bool below maps to a Toggle with no config.
    /// </summary>
    public bool? Member { get; set; }
    public bool Agreed { get; set; }
    /// <summary>
    /// CodeFrom is expected to appear in the Money config as codeFrom, naming the property that
    /// holds the currency code.
    /// </summary>
    [Money(CodeFrom = nameof(Currency))]
    public decimal Budget { get; set; }
    public string Currency { get; set; } = "";
    /// <summary>
    /// DateOnly maps to Date with no config, while DateTime maps to Date with includeTime set to
    /// true.
    /// </summary>
    public DateOnly Born { get; set; }
    public DateTime Seen { get; set; }
    /// <summary>
    /// The three attributes are expected to merge into one Text config, written in the order
    /// pattern, maxLength, multiline.
    /// </summary>
    [StringLength(20), RegularExpression("^[a-z]*$"), DataType(DataType.MultilineText)]
    public string? Notes { get; set; }
    [Hidden]
    public string Secret { get; set; } = "";
    [Display(AutoGenerateField = false)]
    public string Skipped { get; set; } = "";
    /// <summary>
    /// A property of type Money is expected to map to a Money field with a null config, unlike the
    /// attributed decimal Budget.
    /// </summary>
    public Money Price { get; set; }
}

public class FormTests : TestHost
{
    /// <summary>
    /// Builds a definition with fixed key, help and required flag. The rendered labels read
    /// "Amount", which is LabelResourceKey, not the Label "Field".
    /// </summary>
    private static FormFieldDefinitionDto Field(string? config, bool required = false)
        => new() { Key = "F", Label = "Field", LabelResourceKey = "Amount", HelpText = "Help", IsRequired = required, ConfigJson = config };

    [Fact]
    public void ReflectionFormDefinitionProvider_maps_each_type_to_a_field_and_config()
    {
        var fields = ReflectionFormDefinitionProvider.GetFormDefinition(typeof(Applicant)).Fields;

        // Name leads because of its Order = 1; the remaining keys keep declaration order.
        Assert.Equal(["Name", "Age", "Level", "Member", "Agreed", "Budget", "Born", "Seen", "Notes", "Price"], fields.Select(f => f.Key));
        var byKey = fields.ToDictionary(f => f.Key);
        Assert.Equal(("Full name", "As on the passport", true), (byKey["Name"].Label, byKey["Name"].HelpText, byKey["Name"].IsRequired));
        Assert.Equal((FormFieldType.Number, """{"min":18,"max":99}"""), (byKey["Age"].Type, byKey["Age"].ConfigJson));
        Assert.Equal((FormFieldType.Select, """{"options":["Low","High"]}"""), (byKey["Level"].Type, byKey["Level"].ConfigJson));
        Assert.Equal((FormFieldType.Select, """{"options":["true","false"]}"""), (byKey["Member"].Type, byKey["Member"].ConfigJson));
        Assert.Equal((FormFieldType.Toggle, null), (byKey["Agreed"].Type, byKey["Agreed"].ConfigJson));
        Assert.Equal((FormFieldType.Money, """{"codeFrom":"Currency"}"""), (byKey["Budget"].Type, byKey["Budget"].ConfigJson));
        // Parsing the generated JSON exposes codeFrom as CurrencyCodeFromKey, so builder output
        // and parser agree on the key name.
        Assert.Equal("Currency", SsMoneyConfig.Parse(byKey["Budget"].ConfigJson).CurrencyCodeFromKey);
        Assert.Equal((FormFieldType.Date, null), (byKey["Born"].Type, byKey["Born"].ConfigJson));
        Assert.Equal((FormFieldType.Date, """{"includeTime":true}"""), (byKey["Seen"].Type, byKey["Seen"].ConfigJson));
        Assert.Equal((FormFieldType.Text, """{"pattern":"^[a-z]*$","maxLength":20,"multiline":true}"""), (byKey["Notes"].Type, byKey["Notes"].ConfigJson));
        Assert.Equal((FormFieldType.Money, null), (byKey["Price"].Type, byKey["Price"].ConfigJson));
        // With no Display name, the label falls back to the property name.
        Assert.Equal("Age", byKey["Age"].Label);
    }

    [Fact]
    public void Field_configs_parse_bad_json_as_empty()
    {
        // Empty options, and text settings that are all null or false, yield a null config string
        // rather than an empty JSON object.
        Assert.Null(SsFormConfigBuilder.Select([], "pick"));
        Assert.Null(SsFormConfigBuilder.Text(null, null, false));

        var money = SsMoneyConfig.Parse("""{"currencyCode":"EUR","allowCurrencySelect":true,"min":1}""");
        Assert.Equal(("EUR", true, 1m), (money.CurrencyCode, money.AllowCurrencySelect, money.Min));
        // Malformed JSON parses to a config whose fields are null instead of throwing.
        Assert.Null(SsMoneyConfig.Parse("{not json").CurrencyCode);

        // A bad config renders the field as if it had none: single-line, no limit.
        var text = Render<SsFieldText>(p => p.Add(x => x.Field, Field("{oops")));
        Assert.Null(text.Find("input").GetAttribute("maxlength"));
    }

    [Fact]
    public void SsFieldText_reports_typed_text_and_shows_label_help_error_and_read_only()
    {
        string? value = null;
        var cut = Render<SsFieldText>(p => p
            .Add(x => x.Field, Field("""{"maxLength":5,"placeholder":"Name"}""", required: true))
            .Add(x => x.ValidationError, "Too short")
            .Add(x => x.ValueChanged, (string? v) => value = v));

        // The required flag on the field adds the required modifier class to the label.
        Assert.Contains("ss-field__label--required", cut.Find("label").ClassName);
        Assert.Equal("Amount", cut.Find("label").TextContent);
        // maxLength and placeholder from the config pass straight through to the input's
        // attributes.
        Assert.Equal(("5", "Name"), (cut.Find("input").GetAttribute("maxlength"), cut.Find("input").GetAttribute("placeholder")));
        Assert.Equal("Help", cut.Find(".ss-field__help").TextContent);
        Assert.Equal("Too short", cut.Find(".ss-field__error").TextContent);
        // A change event on the input fires ValueChanged with the typed text.
        cut.Find("input").Change("Ann");
        Assert.Equal("Ann", value);

        // Re-rendering with a multiline config swaps the single-line input for a textarea.
        cut.Render(p => p.Add(x => x.Field, Field("""{"multiline":true}""")));
        Assert.Single(cut.FindAll("textarea"));

        // In read-only mode an empty value shows a dash placeholder instead of blank text.
        cut.Render(p => p.Add(x => x.ReadOnly, true).Add(x => x.Value, ""));
        Assert.Equal("—", cut.Find(".ss-field__readonly").TextContent);
    }

    [Fact]
    public async Task Number_select_multiselect_and_rich_text_report_their_stored_form()
    {
        // number and select start as "x", so the later assertions show the callbacks really
        // overwrote them, including select becoming null.
        string? number = "x", select = "x", multi = null, rich = null;
        // The number field stores its value as a string: "2.5" is parsed to 2.5m for
        // RadzenNumeric, and min and max come from the config.
        var num = Render<SsFieldNumber>(p => p.Add(x => x.Field, Field("""{"min":1,"max":10}""")).Add(x => x.Value, "2.5")
            .Add(x => x.ValueChanged, (string v) => number = v));
        var numeric = num.FindComponent<RadzenNumeric<decimal?>>();
        Assert.Equal((2.5m, 1m, 10m), (numeric.Instance.Value, numeric.Instance.Min, numeric.Instance.Max));
        // The decimal the numeric reports comes back through ValueChanged as the string "1234.5",
        // with no group separator.
        await num.InvokeAsync(() => numeric.Instance.ValueChanged.InvokeAsync(1234.5m));
        Assert.Equal("1234.5", number);

        var sel = Render<SsFieldSelect>(p => p.Add(x => x.Field, Field("""{"options":["A","B"]}""")).Add(x => x.Value, "A")
            .Add(x => x.ValueChanged, (string? v) => select = v));
        // Choosing an empty string is reported as null, so an empty choice clears the stored
        // value.
        await sel.InvokeAsync(() => sel.FindComponent<RadzenDropDown<string>>().Instance.ValueChanged.InvokeAsync(""));
        Assert.Null(select);

        // The multiselect keeps its value as a JSON array string, here holding only "A".
        var ms = Render<SsFieldMultiSelect>(p => p.Add(x => x.Field, Field("""{"options":["A","B","C"]}""")).Add(x => x.Value, """["A"]""")
            .Add(x => x.ValueChanged, (string v) => multi = v));
        await ms.InvokeAsync(() => ms.FindComponent<RadzenDropDown<IEnumerable<string>>>().Instance.ValueChanged.InvokeAsync(new[] { "A", "C" }));
        // The new selection is serialized back to a JSON array in selection order.
        Assert.Equal("""["A","C"]""", multi);
        ms.Render(p => p.Add(x => x.ReadOnly, true).Add(x => x.Value, """["B","C"]"""));
        // In read-only mode the stored array is shown as its items joined with a comma and a
        // space.
        Assert.Equal("B, C", ms.Find(".ss-field__readonly").TextContent);

        var rt = Render<SsFieldRichText>(p => p.Add(x => x.Field, Field("""{"maxLength":5}""")).Add(x => x.ValueChanged, (string v) => rich = v));
        await rt.InvokeAsync(() => rt.FindComponent<RadzenHtmlEditor>().Instance.ValueChanged.InvokeAsync("<b>long text</b>"));
        // maxLength cuts the raw HTML string, tags included: "<b>long text</b>" keeps its first
        // five characters, "<b>lo".
        Assert.Equal("<b>lo", rich);
        // The value carries an onclick attribute and a script element. The last innerHTML call
        // sent to the editor is expected to hold neither.
        rt.Render(p => p.Add(x => x.Value, "<p onclick=\"track()\">Hi <b>there</b></p><script>track()</script>"));
        rt.WaitForAssertion(() => Assert.Equal("<p>Hi <b>there</b></p>", JSInterop.Invocations["Radzen.innerHTML"][^1].Arguments[1]));
        rt.Render(p => p.Add(x => x.ReadOnly, true));
        // The read-only view renders the same stripped HTML that went to the editor.
        Assert.Equal("<p>Hi <b>there</b></p>", rt.Find(".ss-field__readonly").InnerHtml);
        Assert.All(new[] { num.Find("label"), sel.Find("label"), ms.Find("label"), rt.Find("label") }, l => Assert.Equal("Amount", l.TextContent));
    }

    [Fact]
    public async Task SsFieldMoney_edits_amount_and_currency_and_shows_the_converted_amount_read_only()
    {
        string? amount = null, code = null;
        // GBP is the configured currency, and allowCurrencySelect adds the currency dropdown
        // beside the amount.
        var cut = Render<SsFieldMoney>(p => p
            .Add(x => x.Field, Field(SsFormConfigBuilder.Money("GBP", null, allowCurrencySelect: true)))
            .Add(x => x.ValueChanged, (string v) => amount = v)
            .Add(x => x.CurrencyCodeChanged, (string v) => code = v));

        // The amount and the currency come back through separate callbacks, ValueChanged and
        // CurrencyCodeChanged.
        await cut.InvokeAsync(() => cut.FindComponent<RadzenNumeric<decimal?>>().Instance.ValueChanged.InvokeAsync(12.5m));
        await cut.InvokeAsync(() => cut.FindComponent<RadzenDropDown<string>>().Instance.ValueChanged.InvokeAsync("EUR"));
        Assert.Equal(("12.5", "EUR"), (amount, code));
        Assert.Equal("Amount", cut.Find("label").TextContent);

        // The display currency is set on the culture context before the read-only field renders,
        // so that field shows a converted amount.
        await Services.GetRequiredService<ICultureContext>().SetDisplayCurrencyAsync("USD");
        var readOnly = Render<SsFieldMoney>(p => p
            .Add(x => x.Field, Field(SsFormConfigBuilder.Money("GBP", null)))
            .Add(x => x.Value, "10").Add(x => x.ReadOnly, true));
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        // The primary text keeps the stored 10 GBP. The approx text shows 12.5 USD, so the test
        // host's converter turns 10 GBP into 12.5 USD.
        Assert.Equal(CurrencyRegistry.Format(new Money(10m, "GBP"), culture), readOnly.Find(".ss-money__primary").TextContent);
        Assert.Contains(CurrencyRegistry.Format(new Money(12.5m, "USD"), culture), readOnly.Find(".ss-money__approx").TextContent);
    }

    [Fact]
    public async Task SsActionButtonBar_shows_allowed_actions_in_order_and_sends_the_confirmed_note()
    {
        // The dialog host is rendered first so the confirmation the bar opens has a place to
        // appear in the markup.
        var dialog = Render<RadzenDialog>();
        // Only withdraw and approve are enabled and allowed from Submitted. submit is allowed only
        // from Draft, and off is disabled.
        var definition = new FormDefinitionDto
        {
            CustomActions =
            [
                new() { Key = "withdraw", Label = "Withdraw", Order = 2, RequiresConfirmation = true, ButtonStyle = CustomActionButtonStyle.Warning, AllowedFromStatuses = [FormSubmissionStatus.Submitted] },
                new() { Key = "approve", Label = "Approve", Order = 1, ButtonStyle = CustomActionButtonStyle.Success, AllowedFromStatuses = [FormSubmissionStatus.Submitted] },
                new() { Key = "submit", Label = "Submit", AllowedFromStatuses = [FormSubmissionStatus.Draft] },
                new() { Key = "off", Label = "Off", IsEnabled = false, AllowedFromStatuses = [FormSubmissionStatus.Submitted] },
            ],
        };
        var submission = new FormSubmissionDto { Id = Guid.NewGuid(), Status = FormSubmissionStatus.Submitted };
        var requests = new List<InvokeCustomActionRequest>();
        var cut = Render<SsActionButtonBar>(p => p.Add(x => x.Definition, definition).Add(x => x.Submission, submission)
            .Add(x => x.LastError, "Failed before").Add(x => x.OnInvoke, (InvokeCustomActionRequest r) => requests.Add(r)));

        var buttons = cut.FindComponents<RadzenButton>();
        // The visible buttons follow Order, approve (1) before withdraw (2), not their order in
        // the list, and each carries its mapped Radzen style.
        Assert.Equal(["Approve", "Withdraw"], buttons.Select(b => b.Instance.Text));
        Assert.Equal([Radzen.ButtonStyle.Success, Radzen.ButtonStyle.Warning], buttons.Select(b => b.Instance.ButtonStyle));
        Assert.Equal("Failed before", cut.Find(".ss-action-bar__error span:last-child").TextContent);

        // approve needs no confirmation, so one click sends a request with the submission id and a
        // null note.
        await cut.FindAll("button")[0].ClickAsync();
        Assert.Equal(("approve", submission.Id, (string?)null), (requests[0].CustomActionKey, requests[0].SubmissionId, requests[0].Note));

        // withdraw needs confirmation: the click opens the dialog, the note is typed into its
        // textarea, and the second confirm button sends it.
        cut.FindAll("button")[1].Click();
        dialog.WaitForAssertion(() => Assert.Contains("Confirm: Withdraw?", dialog.Markup));
        await dialog.InvokeAsync(() => dialog.FindComponent<RadzenTextArea>().Instance.ValueChanged.InvokeAsync("changed my mind"));
        dialog.FindAll(".ss-action-bar__confirm-actions button")[1].Click();
        cut.WaitForAssertion(() => Assert.Equal(2, requests.Count));
        Assert.Equal(("withdraw", "changed my mind"), (requests[1].CustomActionKey, requests[1].Note));
        dialog.WaitForAssertion(() => Assert.DoesNotContain("Confirm: Withdraw?", dialog.Markup));

        cut.FindAll("button")[1].Click();
        dialog.WaitForAssertion(() => Assert.Contains("Confirm: Withdraw?", dialog.Markup));
        // The first confirm button closes the dialog without sending; the request count is still 2
        // afterwards.
        await dialog.FindAll(".ss-action-bar__confirm-actions button")[0].ClickAsync();
        dialog.WaitForAssertion(() => Assert.DoesNotContain("Confirm: Withdraw?", dialog.Markup));

        // No action is allowed from Approved, so the bar shows its empty message and sends nothing
        // new.
        cut.Render(p => p.Add(x => x.Submission, new FormSubmissionDto { Status = FormSubmissionStatus.Approved }));
        Assert.Equal(2, requests.Count);
        Assert.Contains("No actions available", cut.Markup);
    }
}
