/*
 * Builds a list definition, with one column per public readable, non-indexed instance property of
 * a .NET type, and caches one definition per type. GetListDefinition looks the type up or calls
 * Build. Build reads each property's presentation attributes and picks a field kind with
 * InferKind. It takes the label from SplitCamelCase when no Display name exists and gets a
 * compiled getter from CompileAccessor, then sorts and validates the columns.
 */
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Reflection;
using MelnoLia.Controls.Attributes;
using MelnoLia.Controls.Models.Schema;
using MelnoLia.Controls.Query;
using MelnoLia.Globalization;

namespace MelnoLia.Controls.Providers;

/// <summary>
/// Compila un <see cref="SsListDefinition"/> a partir de un tipo de .NET usando reflection optimizada (con cache).
/// Lee los atributos de presentación (Display, Money, Format, Hidden, ControlPlugin, SsFormerKey).
/// </summary>
public static class ReflectionDefinitionProvider
{
    /// <summary>
    /// Shared by all callers and threads. Under a race GetOrAdd may run Build more than once for a
    /// type, but only one result is kept.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, SsListDefinition> Cache = new();

    public static SsListDefinition GetListDefinition(Type itemType)
        => Cache.GetOrAdd(itemType, Build);

    private static SsListDefinition Build(Type type)
    {
        var props = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
            .ToList();

        // Las propiedades referenciadas por MoneyAttribute.CodeFrom se ocultan por defecto
        // si no tienen Display: son auxiliares del valor monetario padre.
        var hiddenCodeFroms = props
            .Select(p => p.GetCustomAttribute<MoneyAttribute>()?.CodeFrom)
            .Where(n => n is not null)
            .ToHashSet(StringComparer.Ordinal);

        var columns = new List<SsColumnDefinition>();

        var order = 0;
        foreach (var prop in props)
        {
            var display = prop.GetCustomAttribute<DisplayAttribute>();
            // Only an explicit AutoGenerateField of false drops the property; a missing attribute
            // or a null value keeps it.
            if (display?.AutoGenerateField == false) continue;

            var money = prop.GetCustomAttribute<MoneyAttribute>();
            var formatAttr = prop.GetCustomAttribute<FormatAttribute>();
            var plugin = prop.GetCustomAttribute<ControlPluginAttribute>();
            var hidden = prop.GetCustomAttribute<HiddenAttribute>();
            var formerKeys = prop.GetCustomAttributes<SsFormerKeyAttribute>().Select(a => a.Key).ToList();

            // A property named by another property's CodeFrom starts hidden only if it has no
            // Display attribute, while HiddenAttribute can hide any column.
            var defaultHidden = (hidden?.HiddenByDefault ?? false)
                || (hiddenCodeFroms.Contains(prop.Name) && display == null);

            // Without Display.Order, the counter is incremented only for that column, giving 1001,
            // 1002, and so on in reflection order. The third unordered property gets 1003, so
            // explicit orders below 1001 sort first.
            columns.Add(new SsColumnDefinition
            {
                Key = prop.Name,
                Label = new SsLocalizedString
                {
                    Default = display?.Name ?? SplitCamelCase(prop.Name),
                    ResourceKey = display?.ResourceKey,
                },
                Kind = InferKind(prop, money, plugin),
                FormatString = formatAttr?.FormatString,
                CurrencyCode = money?.CurrencyCode,
                CurrencyCodeKey = money?.CodeFrom,
                Visible = !defaultHidden,
                Order = display?.Order ?? ++order + 1000,
                PluginName = plugin?.PluginName,
                PluginParameters = plugin?.Parameters,
                ValueAccessor = CompileAccessor(type, prop),
                ValueType = prop.PropertyType,
                FormerKeys = formerKeys is { Count: > 0 } ? formerKeys : null,
            });
        }

        var definition = new SsListDefinition
        {
            EntityKey = type.Name,
            Columns = columns
                .OrderBy(c => c.Order)
                .ThenBy(c => c.Key, StringComparer.Ordinal)
                .ToList(),
        };

        // Runs before the result is cached, so if Validate throws, GetListDefinition throws too
        // and nothing is stored for the type.
        definition.Validate();
        return definition;
    }

    private static SsFieldKind InferKind(PropertyInfo prop, MoneyAttribute? money, ControlPluginAttribute? plugin)
    {
        // Precedence is plugin, then money attribute, then inference from the property type.
        if (plugin is not null) return SsFieldKind.Custom;
        if (money is not null) return SsFieldKind.Money;

        // Nullable types are unwrapped, so int? maps to Number and bool? maps to Boolean.
        var t = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;

        if (t == typeof(Money)) return SsFieldKind.Money;
        if (t == typeof(bool)) return SsFieldKind.Boolean;
        if (t.IsEnum) return SsFieldKind.Select;
        if (t == typeof(DateTime) || t == typeof(DateTimeOffset) || t == typeof(DateOnly)) return SsFieldKind.Date;
        if (t == typeof(decimal) || t == typeof(double) || t == typeof(float) ||
            t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(byte) ||
            t == typeof(uint) || t == typeof(ulong) || t == typeof(ushort))
            return SsFieldKind.Number;

        // Strings and any other unmatched type, including Guid or nested objects, fall back to
        // Text.
        return SsFieldKind.Text;
    }

    /// <summary>
    /// The delegate takes the item as object, casts it to the type, reads the property and boxes
    /// value types. An item of another type throws InvalidCastException.
    /// </summary>
    private static Func<object, object?> CompileAccessor(Type type, PropertyInfo property)
    {
        var param = Expression.Parameter(typeof(object), "obj");
        var cast = Expression.Convert(param, type);
        var body = Expression.Property(cast, property);
        var convert = Expression.Convert(body, typeof(object));
        return Expression.Lambda<Func<object, object?>>(convert, param).Compile();
    }

    private static string SplitCamelCase(string input)
    {
        if (string.IsNullOrEmpty(input)) return input;
        // Puts a space before each uppercase letter after the first, so "OrderDate" becomes "Order
        // Date" and "TotalUSD" becomes "Total U S D".
        return string.Concat(input.Select((x, i) => i > 0 && char.IsUpper(x) ? " " + x : x.ToString()));
    }
}
