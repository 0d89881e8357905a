using System.Text.Json;
using MelnoLia.Globalization;

namespace MelnoLia.Controls.Localization;

/// <summary>
/// Builds the <see cref="SsLocalizedString"/> for a field label
/// out of what we carry on it: a hardcoded default, an optional
/// ResourceKey that points at a translation, and optional
/// per-language overrides.
///
/// This helper is the single place the label is assembled, so every
/// place that must show a field label routes through here.
/// </summary>
public static class SsFieldLabel
{
    /// <summary>
    /// Build a label from a hardcoded default, an optional resource
    /// key and optional overrides given as a JSON object mapping a
    /// language to its text. A blank resource key is treated as none;
    /// overrides that are blank, empty or not valid JSON are ignored.
    /// </summary>
    public static SsLocalizedString From(string @default, string? resourceKey,
        string? overridesJson)
    {
        return new SsLocalizedString
        {
            Default = @default ?? string.Empty,
            ResourceKey = string.IsNullOrWhiteSpace(resourceKey) ? null : resourceKey,
            Overrides = ParseOverrides(overridesJson),
        };
    }

    /// <summary>
    /// Built once and shared by every call rather than allocated per parse.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        PropertyNameCaseInsensitive = true,
    };

    /// <summary>
    /// Null is the single "no overrides" result, whether the input is blank, malformed or an empty
    /// object.
    /// </summary>
    private static Dictionary<string, string>? ParseOverrides(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return null;
        try
        {
            // The whole object must map language to string; one non-string value, such as a
            // number, throws and drops every override.
            var dict = JsonSerializer.Deserialize<Dictionary<string, string>>(json, Json);
            // A JSON null literal gives a null dictionary and an empty object gives Count 0; both
            // collapse to null.
            return dict is { Count: > 0 } ? dict : null;
        }
        catch (JsonException)
        {
            // A malformed override never blocks the label, which falls back to the resource key or
            // the default.
            return null;
        }
    }
}
