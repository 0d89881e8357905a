namespace MelnoLia.Controls.Models;

/// <summary>
/// Describes a single permission in the matrix control.
/// </summary>
public sealed record PermissionDefinitionVm
{
    /// <summary>Permission key — e.g. «projects.create».</summary>
    public string Key { get; init; } = "";

    /// <summary>Display label — e.g. «Create projects».</summary>
    public string Label { get; init; } = "";

    /// <summary>Group name for visual section grouping — e.g. «Projects».</summary>
    public string? Group { get; init; }

    /// <summary>Optional description.</summary>
    public string? Description { get; init; }
}
