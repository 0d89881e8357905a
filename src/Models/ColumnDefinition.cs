namespace MelnoLia.Controls.Models;

/// <summary>
/// Defines a column in the dynamic list
/// </summary>
public class ColumnDefinition
{
    /// <summary>
    /// Property name
    /// </summary>
    public required string PropertyName { get; set; }

    /// <summary>
    /// Display name/header text
    /// </summary>
    public string DisplayName { get; set; }

    /// <summary>
    /// Type of the property
    /// </summary>
    public Type PropertyType { get; set; } = typeof(string);

    /// <summary>
    /// Column order
    /// </summary>
    public int Order { get; set; }

    /// <summary>
    /// Whether the column is visible
    /// </summary>
    public bool Visible { get; set; } = true;

    /// <summary>
    /// Whether the column is sortable
    /// </summary>
    public bool Sortable { get; set; } = true;

    /// <summary>
    /// Whether the column is filterable
    /// </summary>
    public bool Filterable { get; set; } = true;

    /// <summary>
    /// Format string for display
    /// </summary>
    public string? FormatString { get; set; }

    /// <summary>
    /// Column width
    /// </summary>
    public int? Width { get; set; }

    /// <summary>
    /// Plugin name for rendering
    /// </summary>
    public string? PluginName { get; set; }

    /// <summary>
    /// Plugin parameters
    /// </summary>
    public Dictionary<string, object?>? PluginParameters { get; set; }

    /// <summary>
    /// Compiled value accessor for performance
    /// </summary>
    public Func<object, object?>? ValueAccessor { get; set; }
}
