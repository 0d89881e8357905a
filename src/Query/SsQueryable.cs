using System.Globalization;
using System.Text.Json;

namespace MelnoLia.Controls.Query;

/// <summary>
/// Turns raw filter values into the column's type before a data source compares them.
/// </summary>
public static class SsQueryable
{
    /// <summary>
    /// Coerces a raw filter value (a string from a saved view, a JSON value read back from storage,
    /// or the typed value the grid sends) into <paramref name="type"/>, in the invariant culture.
    /// Enums are matched by name, ignoring case. A null value stays null. Returns false when the
    /// value cannot be read as that type.
    /// </summary>
    public static bool TryCoerceValue(object? value, Type type, out object? coerced)
    {
        if (value is JsonElement json)
            value = json.ValueKind switch
            {
                JsonValueKind.Null or JsonValueKind.Undefined => null,
                JsonValueKind.String => json.GetString(),
                _ => json.GetRawText(),
            };

        coerced = value;
        if (value is null || type.IsInstanceOfType(value))
            return true;

        var culture = CultureInfo.InvariantCulture;
        var text = (Convert.ToString(value, culture) ?? "").Trim();
        try
        {
            coerced = type switch
            {
                _ when type == typeof(string) => text,
                _ when type.IsEnum => Enum.GetNames(type).FirstOrDefault(n => string.Equals(n, text, StringComparison.OrdinalIgnoreCase)) is { } name
                    ? Enum.Parse(type, name)
                    : null,
                _ when type == typeof(Guid) => Guid.Parse(text),
                _ when type == typeof(bool) => bool.Parse(text),
                _ when type == typeof(DateTime) => value is DateTimeOffset offset ? offset.DateTime : DateTime.Parse(text, culture, DateTimeStyles.RoundtripKind),
                _ when type == typeof(DateTimeOffset) => value is DateTime date ? new DateTimeOffset(date) : DateTimeOffset.Parse(text, culture),
                _ when type == typeof(DateOnly) => value is DateTime day ? DateOnly.FromDateTime(day) : DateOnly.Parse(text, culture),
                // SByte through Decimal: every built-in numeric type.
                _ when Type.GetTypeCode(type) is >= TypeCode.SByte and <= TypeCode.Decimal => Convert.ChangeType(value is string ? text : value, type, culture),
                _ => null,
            };
        }
        catch (Exception ex) when (ex is FormatException or OverflowException or InvalidCastException or ArgumentException)
        {
            coerced = null;
        }
        return coerced is not null;
    }
}
