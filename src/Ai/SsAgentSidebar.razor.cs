using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace MelnoLia.Controls.Ai;

/// <summary>
/// Collapsible floating sidebar that wraps <see cref="SsAgentPanel"/>.
/// Docks to the left or right edge and can be toggled open/closed.
/// </summary>
public partial class SsAgentSidebar : ComponentBase
{
    /// <summary>Title shown in the panel header.</summary>
    [Parameter] public string Title { get; set; } = "AI Assistant";

    /// <summary>Placeholder for the input field.</summary>
    [Parameter] public string Placeholder { get; set; } = "Ask anything…";

    /// <summary>System prompt for context-aware agents.</summary>
    [Parameter] public string? SystemPrompt { get; set; }

    /// <summary>Whether to show the clear conversation button.</summary>
    [Parameter] public bool AllowClear { get; set; } = true;

    /// <summary>Which side to dock (left or right).</summary>
    [Parameter] public string Side { get; set; } = "right";

    /// <summary>Start in open state.</summary>
    [Parameter] public bool DefaultOpen { get; set; }

    /// <summary>Event fired when the sidebar opens or closes.</summary>
    [Parameter] public EventCallback<bool> OnOpenChanged { get; set; }

    private bool _isOpen;

    /// <summary>
    /// DefaultOpen is read only once, so later changes to it are ignored.
    /// </summary>
    protected override void OnInitialized()
    {
        _isOpen = DefaultOpen;
    }

    /// <summary>
    /// Any value other than "left", including wrong casing, docks to the right.
    /// </summary>
    private string SideClass => Side == "left"
        ? "ss-agent-sidebar--left"
        : "ss-agent-sidebar--right";

    /// <summary>
    /// The panel stays rendered while collapsed, so the conversation survives toggling.
    /// </summary>
    private async Task Toggle()
    {
        _isOpen = !_isOpen;
        await OnOpenChanged.InvokeAsync(_isOpen);
    }
}
