/*
 * Defines the immutable invite payload; DataAnnotations validation rejects an empty or malformed
 * Email, and Role defaults to Member.
 */
using System.ComponentModel.DataAnnotations;

namespace MelnoLia.Controls.Models;

/// <summary>Payload for inviting a new member.</summary>
public sealed record InviteRequestVm
{
    [Required]
    [EmailAddress]
    public string Email { get; init; } = "";

    public string Role { get; init; } = "Member";

    /// <summary>
    /// Defaults to an empty collection rather than null.
    /// </summary>
    public IReadOnlyCollection<string> Permissions { get; init; } = [];

    public string? Note { get; init; }
}
