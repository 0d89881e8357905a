using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using MelnoLia.Controls.Attributes;
using MelnoLia.DynamicForms.Abstractions;
using MelnoLia.Globalization;
using DisplayAttribute = MelnoLia.Controls.Attributes.DisplayAttribute;
using StringLengthAttribute = System.ComponentModel.DataAnnotations.StringLengthAttribute;

namespace MelnoLia.Controls.Providers;

/// <summary>
/// Builds a <see cref="FormDefinitionDto"/> from a CLR type's reflected
/// metadata. Replaces AutoForms' reflection provider as the host-side
/// implementation of DynamicForms' <c>IFormDefinitionProvider</c> — same
/// attribute-driven projection, output shape matching the MelnoLia.*
/// domain (<see cref="SsFormConfigBuilder"/> for typed field configs).
///
/// <para><b>Per-property emission rules</b>:</para>
/// <list type="bullet">
///   <item><c>[Hidden]</c> → drop the field entirely. Ignore-on-serialise.</item>
///   <item><c>[Display(AutoGenerateField = false)]</c> → drop too (consent + AutoForms both honour this).</item>
///   <item><c>[Money]</c> with explicit currency → <see cref="FormFieldType.Money"/> + Money config.</item>
///   <item>CLR <see cref="Money"/> (tuple) with no <c>[Money]</c> → <see cref="FormFieldType.Money"/>,
///         currency resolved at runtime by the renderer (uses the form's currency or holding's default).</item>
///   <item><c>bool</c> → <see cref="FormFieldType.Toggle"/>; <c>bool?</c> → <see cref="FormFieldType.Select"/>.</item>
///   <item>enums → <see cref="FormFieldType.Select"/> with eager options.</item>
///   <item>strings → <see cref="FormFieldType.Text"/> with maxLength/pattern from validators.</item>
///   <item>numerics → <see cref="FormFieldType.Number"/>.</item>
///   <item>DateTime / DateOnly / DateTimeOffset → <see cref="FormFieldType.Date"/>.</item>
///   <item>Anything else → falls through to <see cref="FormFieldType.Text"/>.</item>
/// </list>
///
/// <para>Caches per-type — first call builds, every later call returns the same instance.
/// Light reflection consumer pattern, no JIT emission.</para>
/// </summary>
public static class ReflectionFormDefinitionProvider
{
    /// <summary>
    /// One cached definition per model type, shared by every caller, so callers must not mutate the
    /// returned DTO or its field list. The cache never evicts, so entries live for the process.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, FormDefinitionDto> Cache = new();

    /// <summary>
    /// GetOrAdd may run Build more than once for the same type under a race, but only one result is
    /// stored and returned to all callers.
    /// </summary>
    public static FormDefinitionDto GetFormDefinition(Type modelType)
        => Cache.GetOrAdd(modelType, Build);

    private static FormDefinitionDto Build(Type type)
    {
        // Public, instance, readable, has a getter — writable-only properties are
        // command-shaped and don't belong on a field rail.
        var properties = type
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead)
            .ToList();

        // Foreign keys referenced by [Money(CodeFrom = …)] need to be hidden from
        // the rail by default — they're consumed by whichever Money field points at
        // them, surfacing them separately would be redundant noise.
        var hiddenCodeFroms = properties
            .Select(p => p.GetCustomAttribute<MoneyAttribute>()?.CodeFrom)
            .Where(n => n is not null)
            .ToHashSet(StringComparer.Ordinal);

        // The counter only advances for fields without an explicit Order, so the third unordered
        // field gets 1003. Explicit orders below 1000 therefore sort ahead of every unordered
        // field.
        var fields = new List<FormFieldDefinitionDto>();
        var orderCounter = 0;

        foreach (var prop in properties)
        {
            var displayAttr = prop.GetCustomAttribute<DisplayAttribute>();
            // Checked before anything else, so an opted-out property is dropped even if it also
            // carries [Money] or [Hidden].
            if (displayAttr?.AutoGenerateField == false) continue;

            var hiddenAttr = prop.GetCustomAttribute<HiddenAttribute>();
            var moneyAttr  = prop.GetCustomAttribute<MoneyAttribute>();

            // Hidden by [Hidden] OR by being a foreign-key for a sibling [Money]
            // (which we don't want to look like its own field). The Display attr can
            // still override the by-default-hide rule.
            var defaultHidden = hiddenAttr?.HiddenByDefault == true
                             || (hiddenCodeFroms.Contains(prop.Name) && displayAttr is null);
            // Hidden fields are skipped before the order counter moves, so they leave no gaps in
            // the fallback numbering.
            if (defaultHidden) continue;

            var (fieldType, configJson) = MapTypeAndConfig(prop, moneyAttr);
            var required = prop.GetCustomAttribute<RequiredAttribute>() is not null;

            fields.Add(new FormFieldDefinitionDto
            {
                Key   = prop.Name,
                // Display.Name supplies a human label ("Tin hiệu" etc.); fall back to
                // the property name split on capital letters.
                Label = displayAttr?.Name ?? SplitCamelCase(prop.Name),
                LabelResourceKey = displayAttr?.ResourceKey,
                LabelOverridesJson = null,
                HelpText = displayAttr?.Description,
                Type = fieldType,
                Order = displayAttr?.Order ?? ++orderCounter + 1000,
                IsRequired = required,
                ConfigJson = configJson
            });
        }

        return new FormDefinitionDto
        {
            Key = type.Name,
            Title = type.Name,
            IsActive = true,
            // Final stable order: explicit [Display(Order)] takes precedence, then
            // declaration order, then key.
            Fields = fields.OrderBy(f => f.Order).ThenBy(f => f.Key, StringComparer.Ordinal).ToList()
        };
    }

    private static (FormFieldType Type, string? Config) MapTypeAndConfig(PropertyInfo prop, MoneyAttribute? money)
    {
        // Nullable wrappers are unwrapped so that int? maps like int. The bool check below still
        // looks at the raw type to tell bool from bool?.
        var t = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
        var range = prop.GetCustomAttribute<RangeAttribute>();
        // Range bounds go through ToString and decimal.TryParse with the current culture. A bound
        // that does not parse, or a double bound outside the decimal range, becomes null instead
        // of throwing.
        decimal? min = range is null || !decimal.TryParse(range.Minimum?.ToString(), out var rMin) ? null : rMin;
        decimal? max = range is null || !decimal.TryParse(range.Maximum?.ToString(), out var rMax) ? null : rMax;

        // Explicit [Money] attribute (with optional currency / codeFrom).
        if (money is not null)
            return (FormFieldType.Money, SsFormConfigBuilder.Money(money.CurrencyCode, money.CodeFrom, min: min, max: max));

        // CLR type MelnoLia.Globalization.Money — surface as a Money field without
        // committing to a currency. The runtime renderer falls back to the holding /
        // form default.
        if (t == typeof(Money))
            return (FormFieldType.Money, null);

        // Only non-nullable bool reaches this line. A bool? falls through to the Select branch so
        // that "unset" is still a choice.
        if (prop.PropertyType == typeof(bool))
            return (FormFieldType.Toggle, null);

        // Nullable bool becomes a true/false select so the unset state stays representable.
        if (t == typeof(bool))
            return (FormFieldType.Select, SsFormConfigBuilder.Select(new[] { "true", "false" }));

        // Options are the enum member names, so the stored values are names, not underlying
        // numbers.
        if (t.IsEnum)
            return (FormFieldType.Select, SsFormConfigBuilder.Select(Enum.GetNames(t)));

        if (t == typeof(DateTime) || t == typeof(DateTimeOffset) || t == typeof(DateOnly))
            return (FormFieldType.Date, SsFormConfigBuilder.Date(includeTime: t != typeof(DateOnly)));

        // Only the listed primitive types count as numeric. For example, sbyte, nint and
        // BigInteger drop through to Text.
        if (IsNumeric(t))
            return (FormFieldType.Number, SsFormConfigBuilder.Number(min, max));

        // Strings + anything else → Text. StringLength / MaxLength / RegEx attributes
        // tighten the rendered control; plain string with no validators stays a free
        // text input. MultilineText flips the same field into a textarea via the
        // <c>multiline</c> config flag.
        var sl = prop.GetCustomAttribute<StringLengthAttribute>();
        var ml = prop.GetCustomAttribute<MaxLengthAttribute>();
        var pattern = prop.GetCustomAttribute<RegularExpressionAttribute>()?.Pattern;
        var multiline = prop.GetCustomAttribute<DataTypeAttribute>()?.DataType == DataType.MultilineText;
        // StringLength wins over MaxLength when both are present. MinimumLength is not carried
        // into the config.
        int? maxLength = sl?.MaximumLength ?? ml?.Length;
        return (FormFieldType.Text, SsFormConfigBuilder.Text(pattern, maxLength, multiline));
    }

    private static bool IsNumeric(Type t)
        => t == typeof(decimal) || t == typeof(double) || t == typeof(float)
        || t == typeof(int) || t == typeof(long) || t == typeof(short)
        || t == typeof(byte) || t == typeof(uint) || t == typeof(ulong)
        || t == typeof(ushort);

    /// <summary>
    /// "TinHieu" → "Tin Hieu". Conservative split — single-letter abbreviations
    /// stay glued. The consumer can override with [Display(Name = …)].
    /// </summary>
    private static string SplitCamelCase(string input)
        => string.IsNullOrEmpty(input)
            ? input
            : string.Concat(input.Select((x, i) => i > 0 && char.IsUpper(x) ? " " + x : x.ToString()));
}
