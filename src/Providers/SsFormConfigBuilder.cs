using System.Text.Json;
using System.Text.Json.Serialization;
using MelnoLia.DynamicForms.Abstractions;

namespace MelnoLia.Controls.Providers;

/// <summary>
/// Small builder for the per-type JSON payloads carried by
/// <see cref="FormFieldDefinitionDto.ConfigJson"/>. Returns null for types that take
/// no extra settings, so consumers can pass the result straight through.
///
/// <para>Mirrors the AutoForms / DynamicForms helper of the same name but emits the
/// MelnoLia <see cref="FormFieldType"/> discriminators
/// (Money=8, Select=3, Text=0, Number=1, Date=2, Toggle=9).</para>
/// </summary>
public static class SsFormConfigBuilder
{
    /// <summary>
    /// A null naming policy keeps the anonymous-type member names exactly as written (camelCase).
    /// Null members are left out, which is what lets Emit collapse an empty shape to null.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        PropertyNamingPolicy = null,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    public static string? Text(string? pattern, int? maxLength, bool multiline, string? placeholder = null)
        => Emit(new { pattern, maxLength, multiline = multiline ? true : (bool?)null, placeholder });

    public static string? Number(decimal? min, decimal? max, decimal? step = null, string? placeholder = null)
        => Emit(new { min, max, step, placeholder });

    /// <summary>
    /// Both a null and an empty option list give no config at all, even if a placeholder is passed.
    /// </summary>
    public static string? Select(IReadOnlyCollection<string>? options, string? placeholder = null)
        => options is { Count: > 0 }
            ? Emit(new { options, placeholder })
            : null;

    /// <summary>
    /// Money config carries the default ISO 4217 currency (e.g. <c>"VND"</c>), an
    /// optional secondary property name to read the currency code from at runtime
    /// (<c>codeFrom</c>), and the same numeric min/max as Number fields.
    /// </summary>
    public static string? Money(string? currencyCode, string? codeFromKey, bool allowCurrencySelect = false,
        decimal? min = null, decimal? max = null, string? placeholder = null)
        => Emit(new
        {
            currencyCode,
            codeFrom = codeFromKey,
            allowCurrencySelect = allowCurrencySelect ? true : (bool?)null,
            min, max, placeholder
        });

    /// <summary>
    /// Date-only fields return null config, so an absent config means the field has no time part.
    /// </summary>
    public static string? Date(bool includeTime)
        => includeTime ? Emit(new { includeTime = true }) : null;

    /// <summary>
    /// Serialises the shape with null properties skipped (the WhenWritingNull rule set in
    /// <see cref="Options"/>) and returns null when nothing is left, so the persisted
    /// ConfigJson stays minimal.
    /// </summary>
    private static string? Emit(object shape)
    {
        var json = JsonSerializer.Serialize(shape, Options);
        // The literal "{}" comparison relies on compact output, which holds because Options does
        // not set WriteIndented.
        return json == "{}" ? null : json;
    }
}

/// <summary>
/// MelnoLia renderer-side parsed view of a Money field's <c>ConfigJson</c>. Static
/// helper that mirrors <see cref="FormFieldConfigParser"/>'s pattern from AutoForms —
/// kept around so the renderer doesn't pull <see cref="System.Text.Json"/> plumbing
/// into every component that needs the rendering hints.
/// </summary>
public sealed class SsMoneyConfig
{
    public string? CurrencyCode { get; set; }
    [JsonPropertyName("codeFrom")]
    public string? CurrencyCodeFromKey { get; set; }
    public bool AllowCurrencySelect { get; set; }
    public decimal? Min { get; set; }
    public decimal? Max { get; set; }
    public string? Placeholder { get; set; }

    /// <summary>
    /// Web defaults plus case-insensitive matching let "codeFrom" and "allowCurrencySelect" in any
    /// casing bind. codeFrom binds to CurrencyCodeFromKey through its JSON name.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web)
    {
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    /// <summary>
    /// Never throws on bad input. Null, whitespace or malformed JSON all give an empty config with
    /// every property null or false.
    /// </summary>
    public static SsMoneyConfig Parse(string? configJson)
    {
        if (string.IsNullOrWhiteSpace(configJson)) return new();
        try { return JsonSerializer.Deserialize<SsMoneyConfig>(configJson, Options) ?? new(); }
        catch (JsonException) { return new(); }
    }
}
