using Microsoft.AspNetCore.Components;

namespace MelnoLia.Controls.Interfaces;

/// <summary>
/// Context passed to form control plugins
/// </summary>
public class FormContext
{
    /// <summary>
    /// Property name being edited
    /// </summary>
    public required string PropertyName { get; set; }

    /// <summary>
    /// Current value
    /// </summary>
    public object? Value { get; set; }

    /// <summary>
    /// Property type
    /// </summary>
    public Type PropertyType { get; set; } = typeof(string);

    /// <summary>
    /// Value change callback
    /// </summary>
    public EventCallback<object?> ValueChanged { get; set; }

    /// <summary>
    /// Plugin parameters
    /// </summary>
    public Dictionary<string, object?>? Parameters { get; set; }

    /// <summary>
    /// Whether the control is read-only
    /// </summary>
    public bool ReadOnly { get; set; }
}
