/*
 * Lists three membership states: active, invited and suspended.
 */
namespace MelnoLia.Controls.Models;

public enum SsMembershipStatus { Active, Invited, Suspended }
