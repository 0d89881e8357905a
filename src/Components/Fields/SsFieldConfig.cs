using System.Text.Json;
using System.Text.Json.Serialization;

namespace MelnoLia.Controls.Components.Fields;

/// <summary>
/// Tiny, deliberately non-reflective helper for deserialising
/// <c>SsFieldEditor.ConfigJson</c> into a strongly-typed record. Uses the
/// web default <see cref="JsonSerializerOptions"/> (camel-case keys,
/// case-insensitive reads) so the shape the API persists matches what we
/// read back.
/// </summary>
internal static class SsFieldConfig
{
    /// <summary>
    /// Web defaults already read case-insensitively; the explicit flag keeps that behaviour stated.
    /// The ignore-null setting affects writing only, so it has no effect on Parse.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new JsonSerializerOptions(JsonSerializerDefaults.Web)
    {
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    /// <summary>
    /// Never throws on bad JSON and never returns null: blank input, a JSON null literal, or
    /// malformed JSON all yield a default-constructed T. Unknown properties are ignored by default.
    /// </summary>
    internal static T Parse<T>(string? configJson) where T : new()
    {
        if (string.IsNullOrWhiteSpace(configJson)) return new T();
        try
        {
            var parsed = JsonSerializer.Deserialize<T>(configJson!, Options);
            return parsed ?? new T();
        }
        catch (JsonException)
        {
            return new T();
        }
    }
}

/// <summary>Config payload for <see cref="FieldType.Text"/>.</summary>
internal sealed class SsFieldTextConfig
{
    /// <summary>Optional regex the caller may enforce.</summary>
    public string? Pattern { get; set; }

    /// <summary>Max character count. Null = unlimited.</summary>
    public int? MaxLength { get; set; }

    /// <summary>Placeholder shown when the value is empty.</summary>
    public string? Placeholder { get; set; }

    /// <summary>Render as multi-line textarea instead of single-line input.</summary>
    public bool Multiline { get; set; }
}

/// <summary>Config payload for <see cref="FieldType.Number"/>.</summary>
internal sealed class SsFieldNumberConfig
{
    /// <summary>Inclusive minimum value.</summary>
    public decimal? Min { get; set; }

    /// <summary>Inclusive maximum value.</summary>
    public decimal? Max { get; set; }

    /// <summary>Step increment.</summary>
    public decimal? Step { get; set; }

    /// <summary>Placeholder shown when the value is empty.</summary>
    public string? Placeholder { get; set; }
}

/// <summary>Config payload for <see cref="FieldType.Date"/>.</summary>
internal sealed class SsFieldDateConfig
{
    /// <summary>When true, show a date + time picker instead of date-only.</summary>
    public bool IncludeTime { get; set; }
}

/// <summary>Config payload for <see cref="FieldType.Select"/>.</summary>
internal sealed class SsFieldSelectConfig
{
    /// <summary>Ordered option list. Empty list yields an empty dropdown.</summary>
    public List<string> Options { get; set; } = new();

    /// <summary>Optional placeholder shown when no selection has been made.</summary>
    public string? Placeholder { get; set; }
}

/// <summary>Config payload for <see cref="FieldType.File"/>.</summary>
internal sealed class SsFieldFileConfig
{
    /// <summary>Comma-separated MIME types. Null → accept anything.</summary>
    public string? AcceptedMimeTypes { get; set; }

    /// <summary>Optional total size cap per file in bytes.</summary>
    public int? MaxSizeBytes { get; set; }
}

/// <summary>Config payload for <see cref="FieldType.RichText"/>.</summary>
internal sealed class SsFieldRichTextConfig
{
    /// <summary>Soft cap on HTML character count.</summary>
    public int? MaxLength { get; set; }
}
