using Microsoft.AspNetCore.Components;
using Radzen.Blazor;
using MelnoLia.Controls.Components;
using MelnoLia.Controls.Models;

namespace MelnoLia.Controls.Components;

public partial class SsAcceptInvitationCard : ComponentBase
{
    /// <summary>The invitation to display. Pass null when the token is invalid.</summary>
    [Parameter] public InvitationDetailVm? Invitation { get; set; }

    /// <summary>True while the invitation is being processed; disables the actions.</summary>
    [Parameter] public bool IsBusy { get; set; }

    /// <summary>Error message to display.</summary>
    [Parameter] public string? ErrorMessage { get; set; }

    /// <summary>
    /// Raised by the Accept and Decline buttons, which are disabled while IsBusy is true, so a
    /// second click cannot fire during processing.
    /// </summary>
    [Parameter] public EventCallback OnAccept  { get; set; }
    [Parameter] public EventCallback OnDecline { get; set; }

    /// <summary>
    /// Forwards without a payload; the parent reads the invitation and token itself.
    /// </summary>
    private Task HandleAccept()  => OnAccept.InvokeAsync();
    private Task HandleDecline() => OnDecline.InvokeAsync();
}
