using MelnoLia.Globalization;

namespace MelnoLia.Controls.Models.Schema;

/// <summary>
/// One list, described as data: which collection it reads, what it means as a
/// whole, and which columns it offers. Everything the universal grid needs to put
/// a list on screen, and nothing about where the list came from.
///
/// <para>This is a definition, not UI code: two callers holding the same
/// definition get the same list.</para>
/// </summary>
public sealed class SsListDefinition
{
    /// <summary>
    /// The collection this list reads — the entity name the item service's
    /// paging and counting calls take.
    /// </summary>
    public required string EntityKey { get; init; }

    /// <summary>The list's title — a <see cref="SsLocalizedString"/> resolved at read time.</summary>
    public SsLocalizedString Title { get; init; }

    /// <summary>The columns the list offers.</summary>
    public List<SsColumnDefinition> Columns { get; init; } = new();

    /// <summary>What the grid offers on top of it — views, filtering, sorting, paging.</summary>
    public SsListCapabilities Capabilities { get; init; } = new();

    /// <summary>
    /// A copy, because the grid reorders <see cref="Columns"/> when a view
    /// definition is applied and a caller's definition must not be changed by
    /// the act of displaying it.
    /// </summary>
    public SsListDefinition Clone() => new()
    {
        EntityKey = EntityKey,
        Title = Title,
        Columns = Columns.Select(c => new SsColumnDefinition
        {
            Key = c.Key,
            Label = c.Label,
            Kind = c.Kind,
            FormatString = c.FormatString,
            CurrencyCode = c.CurrencyCode,
            CurrencyCodeKey = c.CurrencyCodeKey,
            Sortable = c.Sortable,
            Filterable = c.Filterable,
            Visible = c.Visible,
            Order = c.Order,
            Width = c.Width,
            PluginName = c.PluginName,
            PluginParameters = c.PluginParameters,
            ValueAccessor = c.ValueAccessor,
            ValueType = c.ValueType,
            FormerKeys = c.FormerKeys,
            CellTemplate = c.CellTemplate,
        }).ToList(),
        Capabilities = Capabilities,
    };

    /// <summary>
    /// Fails fast on two defects that would otherwise render as a blank or a
    /// guess: a duplicated column key and a <c>Money</c> column with no currency
    /// resolvable. Called where the definition is assembled.
    /// </summary>
    public void Validate()
    {
        // Ordinal comparison, so "Name" and "name" count as two distinct keys.
        var keys = new HashSet<string>(StringComparer.Ordinal);
        foreach (var column in Columns)
        {
            // All keys are collected before any Money column is checked, so a CurrencyCodeKey may
            // name a column declared after the Money column that uses it.
            if (!keys.Add(column.Key))
                throw new SsDefinitionException($"List '{EntityKey}': duplicate column key '{column.Key}'.");
        }
        // Only Money columns need a currency; other kinds may leave CurrencyCode and
        // CurrencyCodeKey unset.
        foreach (var column in Columns.Where(c => c.Kind == SsFieldKind.Money))
        {
            // Nothing to resolve it from: no literal, no item-borne key, no
            // computed accessor.
            if (column.CurrencyCode is null && column.CurrencyCodeKey is null && column.ValueAccessor is null)
                throw new SsDefinitionException(
                    $"List '{EntityKey}': Money column '{column.Key}' needs CurrencyCode or CurrencyCodeKey.");
            // A ValueAccessor alone passes the check above, so this check applies only when a
            // sibling key is actually given. The key must match another column's Key exactly,
            // because lookup uses the same ordinal set.
            if (column.CurrencyCodeKey is not null && !keys.Contains(column.CurrencyCodeKey))
                throw new SsDefinitionException(
                    $"List '{EntityKey}': Money column '{column.Key}' has CurrencyCodeKey " +
                    $"'{column.CurrencyCodeKey}' with no matching column.");
        }
    }
}

/// <summary>What the grid offers beyond rendering the data.</summary>
public sealed class SsListCapabilities
{
    /// <summary>Filtering.</summary>
    public bool AllowFiltering { get; init; } = true;

    /// <summary>Column-header sorting.</summary>
    public bool AllowSorting { get; init; } = true;

    /// <summary>Paging.</summary>
    public bool AllowPaging { get; init; } = true;

    /// <summary>Whether the grid also offers saved view definitions.</summary>
    public bool EnableViewManagement { get; init; } = true;

    /// <summary>The default number of rows per page.</summary>
    public int DefaultPageSize { get; init; } = 25;
}
