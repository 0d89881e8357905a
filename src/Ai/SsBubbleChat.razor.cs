using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace MelnoLia.Controls.Ai;

/// <summary>
/// Conversational bubble widget — a floating FAB button that opens a chat drawer.
/// Suitable for support chatbots, guided Q&A, and mobile-first scenarios.
/// </summary>
public partial class SsBubbleChat : ComponentBase
{
    /// <summary>Title shown in the chat drawer header.</summary>
    [Parameter] public string Title { get; set; } = "AI Assistant";

    /// <summary>Placeholder for the message input.</summary>
    [Parameter] public string Placeholder { get; set; } = "Ask anything…";

    /// <summary>System prompt passed to AIDA for context.</summary>
    [Parameter] public string? SystemPrompt { get; set; }

    /// <summary>Material icon name for the FAB button.</summary>
    [Parameter] public string FabIcon { get; set; } = "smart_toy";

    /// <summary>Whether to show the clear conversation button.</summary>
    [Parameter] public bool AllowClear { get; set; } = true;

    /// <summary>Position on screen: "bottom-right", "bottom-left", "top-right" or "top-left".</summary>
    [Parameter] public string Position { get; set; } = "bottom-right";

    /// <summary>Start the drawer open.</summary>
    [Parameter] public bool DefaultOpen { get; set; }

    private bool _isOpen;

    /// <summary>
    /// DefaultOpen is read only once, so later changes to it are ignored.
    /// </summary>
    protected override void OnInitialized()
    {
        _isOpen = DefaultOpen;
    }

    /// <summary>
    /// Unknown Position values fall back to bottom-right.
    /// </summary>
    private string PositionClass => Position switch
    {
        "bottom-left" => "ss-bubble-chat--bl",
        "top-right" => "ss-bubble-chat--tr",
        "top-left" => "ss-bubble-chat--tl",
        _ => "ss-bubble-chat--br"
    };

    /// <summary>
    /// The panel stays rendered while closed, so the conversation survives closing. Unlike the
    /// sidebar, no event reports the change.
    /// </summary>
    private void ToggleChat()
    {
        _isOpen = !_isOpen;
    }
}
