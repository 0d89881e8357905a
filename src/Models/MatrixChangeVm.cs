namespace MelnoLia.Controls.Models;

/// <summary>
/// Raised when the user toggles a cell in the permissions matrix.
/// </summary>
public sealed record MatrixChangeVm
{
    /// <summary>The role whose permission changed (e.g. «Manager», «Member»).</summary>
    public string Role { get; init; } = "";

    /// <summary>The permission key that was toggled.</summary>
    public string PermissionKey { get; init; } = "";

    /// <summary>True = granted, false = revoked.</summary>
    public bool Granted { get; init; }
}
