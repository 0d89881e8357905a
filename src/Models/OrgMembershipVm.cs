namespace MelnoLia.Controls.Models;

/// <summary>
/// View model for a user's membership in a single organization.
/// </summary>
public sealed record OrgMembershipVm
{
    public Guid OrgId { get; init; }
    public string OrgName { get; init; } = "";
    public string? OrgIcon { get; init; }
    public string Role { get; init; } = "Member";
    /// <summary>
    /// IsPersonal and IsActive are independent flags; both default to false unless set.
    /// </summary>
    public bool IsPersonal { get; init; }
    public bool IsActive { get; init; }
}
