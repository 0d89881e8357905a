using Microsoft.AspNetCore.Components;
using MelnoLia.Globalization;

namespace MelnoLia.Controls.Models.Schema;

/// <summary>
/// One column in the universal grid, described as data.
///
/// <para>Columns from different sources, each carrying its own description of a
/// column, are normalised into this shape rather than the UI being made to
/// understand any of them: a caller builds a
/// <c>List&lt;SsColumnDefinition&gt;</c>, hands it to the grid, and the one grid
/// renders it.</para>
///
/// <para>Values either come from <see cref="ValueAccessor"/> or are read off each
/// row by <see cref="Key"/>.</para>
/// </summary>
public sealed class SsColumnDefinition
{
    /// <summary>Which column this is — the field key, persistent across view definitions.</summary>
    public required string Key { get; init; }

    /// <summary>The column header, as a localized string resolved at read time.</summary>
    public required SsLocalizedString Label { get; init; }

    // ------------------------------------------------------------ rendering kind

    /// <summary>How the value is rendered — picks the built-in cell template.</summary>
    public SsFieldKind Kind { get; init; }

    /// <summary>
    /// .NET format string, for <see cref="SsFieldKind.Number"/> and the numeral
    /// part of a <see cref="SsFieldKind.Money"/> value (F2, N0, …).
    /// </summary>
    public string? FormatString { get; init; }

    /// <summary>
    /// ISO 4217 currency code, or <see langword="null"/> when it must be read from
    /// the item at render time (<see cref="CurrencyCodeKey"/> / <see cref="ValueAccessor"/>).
    /// Only meaningful for <see cref="SsFieldKind.Money"/>.
    /// </summary>
    public string? CurrencyCode { get; init; }

    /// <summary>Sibling column holding the ISO 4217 code.</summary>
    public string? CurrencyCodeKey { get; init; }

    // --------------------------------------------------------------- behaviour

    /// <summary>Whether the user may sort by this column.</summary>
    public bool Sortable { get; init; } = true;

    /// <summary>Whether the user may filter by this column.</summary>
    public bool Filterable { get; init; } = true;

    // ------------------------------------------------------------ layout (IViewColumn)

    /// <summary>
    /// Whether the column is shown by default. The user's saved view definition
    /// can override this, which is why it is mutable where the rest is init-only.
    /// </summary>
    public bool Visible { get; set; } = true;

    /// <summary>Position when there is no saved view definition to dictate one.</summary>
    public int Order { get; set; }

    /// <summary>Width in pixels, when the column has one.</summary>
    public int? Width { get; set; }

    // -------------------------------------------------- composite cells (plugins)

    /// <summary>
    /// Names a grid plugin that owns this cell. The plugin renders the cell
    /// (a composite such as icon(s) + name + popup) instead of the built-in
    /// <see cref="Kind"/> cells.
    /// </summary>
    public string? PluginName { get; init; }

    /// <summary>
    /// Per-column parameters for the plugin — typically <c>{"binding":
    /// "&lt;field&gt;"}</c>; absent, the plugin reads the cell&apos;s values.
    /// </summary>
    public IReadOnlyDictionary<string, object?>? PluginParameters { get; init; }

    // -------------------------------------------------------------- value access

    /// <summary>
    /// Pulls this column&apos;s value out of a row. <see langword="null"/> reads the
    /// row's field named <see cref="Key"/>; a caller supplies an accessor when the
    /// value is derived (a joined name, a computed total) rather than a stored field.
    /// </summary>
    public Func<object, object?>? ValueAccessor { get; init; }

    /// <summary>
    /// The declared CLR type of the value, when known — used to pick a sensible
    /// filter editor. Optional: without it <see cref="Kind"/> alone decides.
    /// </summary>
    public Type? ValueType { get; init; }

    // ---------------------------------------------------------- structure change

    /// <summary>
    /// Former keys of this column (e.g. <c>"MainData.Client.Salutation"</c>), so a
    /// saved view definition that still asks for an old key can be matched to
    /// this column.
    /// </summary>
    public IReadOnlyList<string>? FormerKeys { get; init; }

    // ---------------------------------------------------------------- escape hatch

    /// <summary>
    /// Overrides rendering with a caller-supplied cell. The escape hatch that
    /// lets a column bind to anything — service data the grid cannot see, a
    /// computed value — without the grid learning about it. The context is the
    /// row being rendered.
    /// </summary>
    public RenderFragment<object?>? CellTemplate { get; init; }
}
