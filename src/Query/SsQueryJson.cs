using System.Text.Json;
using System.Text.Json.Serialization;

namespace MelnoLia.Controls.Query;

/// <summary>The JSON settings an <see cref="Data.SsDataPage{TItem}"/> travels with.</summary>
public static class SsQueryJson
{
    /// <summary>
    /// Web defaults (camelCase, case-insensitive reads) with enums written by name, so issue kinds
    /// and parts survive a change in the order of their members.
    /// </summary>
    public static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() },
    };
}
