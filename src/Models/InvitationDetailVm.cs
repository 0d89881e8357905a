namespace MelnoLia.Controls.Models;

/// <summary>
/// A resolved invitation: enough to render the "someone invited you to work on
/// <c>app</c>" page (and to hand a signup page the context behind a personal
/// invite).
/// </summary>
public sealed record InvitationDetailVm
{
    /// <summary>The app's name, or the project's name for a project-member invitation.</summary>
    public string AppName { get; init; } = "";
    /// <summary>The app's icon name.</summary>
    public string AppIcon { get; init; } = "";
    /// <summary><c>Member</c>, <c>Developer</c>, <c>Owner</c>, <c>Editor</c> / <c>Viewer</c>, or <c>Peer</c>.</summary>
    public string Role { get; init; } = "Member";
    /// <summary>The addressee&apos;s name (member invitation) or email (project invitation) — empty for an open link.</summary>
    public string InviteeEmail { get; init; } = "";
    /// <summary>FullName of the user who sent it (project invitation only).</summary>
    public string InviterName { get; init; } = "";
    /// <summary>The inviter&apos;s note, if any.</summary>
    public string Note { get; init; } = "";
    /// <summary>When the invitation expires; null if it never does.</summary>
    public DateTime? ExpiresAt { get; init; }
}
