namespace MelnoLia.Controls.Interfaces;

/// <summary>
/// Cell-render context handed to a grid plugin's cell callback.
///
/// <para>Plugin dispatch is by column (<c>SsColumnDefinition.PluginName</c>),
/// so the <see cref="PropertyName"/> is the column's logical key and
/// <see cref="RowData"/> / <see cref="Parameters"/> carry the row and the
/// column definition's plugin parameters.</para>
/// </summary>
public class ColumnContext
{
    /// <summary>The column's logical key (<c>SsColumnDefinition.Key</c>).</summary>
    public required string PropertyName { get; set; }

    /// <summary>
    /// The column's <c>PluginParameters</c> — including the
    /// <c>binding</c> the declaring view set.
    /// </summary>
    public Dictionary<string, object?>? Parameters { get; set; }

    /// <summary>Declared CLR type of the value (<c>typeof(string)</c> default).</summary>
    public Type PropertyType { get; set; } = typeof(string);

    /// <summary>The row the cell renders, if any.</summary>
    public object? RowData { get; set; }
}
