// Stand-in for the MelnoLia.Globalization package (not served by any registry): only what MelnoLia.Controls uses.
using System.Globalization;
using Microsoft.Extensions.Localization;

namespace MelnoLia.Globalization;

/// <summary>
/// A text resolved at read time: a per-language override, else a resource, else the default.
/// </summary>
public sealed class SsLocalizedString
{
    public string Default { get; init; } = "";

    public string? ResourceKey { get; init; }

    /// <summary>Texts by culture name ("fr-CA") or language ("fr").</summary>
    public IReadOnlyDictionary<string, string>? Overrides { get; init; }

    public string Resolve(CultureInfo culture, IStringLocalizer localizer)
    {
        if (Overrides is not null
            && (Overrides.TryGetValue(culture.Name, out var text) || Overrides.TryGetValue(culture.TwoLetterISOLanguageName, out text)))
            return text;
        if (ResourceKey is not null && localizer[ResourceKey] is { ResourceNotFound: false } found)
            return found.Value;
        return Default;
    }
}
