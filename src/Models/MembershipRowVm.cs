/*
 * Carries one membership row as an immutable record with value equality, built through object
 * initializers.
 */
namespace MelnoLia.Controls.Models;

/// <summary>View model for a membership row.</summary>
public sealed record MembershipRowVm
{
    public Guid Id { get; init; }
    public Guid UserId { get; init; }
    /// <summary>
    /// Starts as null despite its non-nullable type, so every initializer must set it.
    /// </summary>
    public string DisplayName { get; init; } = null!;
    public string Email { get; init; } = "";
    public string? AvatarUrl { get; init; }
    public string Role { get; init; } = "Member";
    public SsMembershipStatus Status { get; init; }
    public DateTime? LastLoginAt { get; init; }
    public DateTime? InvitedAt { get; init; }
}
