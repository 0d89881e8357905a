namespace MelnoLia.Controls.Models;

/// <summary>
/// View model for a user's membership in a single app.
/// </summary>
public sealed record AppMembershipVm
{
    public Guid AppId { get; init; }
    public string AppName { get; init; } = "";
    public string? AppIcon { get; init; }
    /// <summary>
    /// Role is a free string defaulting to "Member"; nothing here restricts it to known roles.
    /// </summary>
    public string Role { get; init; } = "Member";
    public bool IsActive { get; init; }
}
