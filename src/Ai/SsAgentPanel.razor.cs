using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace MelnoLia.Controls.Ai;

/// <summary>
/// Full chat panel that sends messages to AIDA's streaming chat endpoint
/// and renders the conversation.
/// </summary>
public partial class SsAgentPanel : ComponentBase, IDisposable
{
    /// <summary>
    /// The agent client comes from dependency injection, so the host must register an IAidaClient
    /// before any panel renders.
    /// </summary>
    [Inject] private IAidaClient AidaClient { get; set; } = null!;

    [Inject] private IJSRuntime JS { get; set; } = null!;

    /// <summary>Title shown in the panel header.</summary>
    [Parameter] public string Title { get; set; } = "AI Assistant";

    /// <summary>Placeholder for the input field.</summary>
    [Parameter] public string Placeholder { get; set; } = "Ask anything…";

    /// <summary>Empty state text.</summary>
    [Parameter] public string EmptyText { get; set; } = "Start a conversation";

    /// <summary>System prompt for context-aware agents.</summary>
    [Parameter] public string? SystemPrompt { get; set; }

    /// <summary>Whether to show the clear conversation button.</summary>
    [Parameter] public bool AllowClear { get; set; } = true;

    /// <summary>Callback when a user message is sent.</summary>
    [Parameter] public EventCallback<string> OnMessageSent { get; set; }

    /// <summary>Callback when an assistant response is received.</summary>
    [Parameter] public EventCallback<string> OnResponseReceived { get; set; }

    /// <summary>CSS class on root.</summary>
    [Parameter] public string CssClass { get; set; } = "";

    private readonly List<AiChatMessage> _messages = [];
    private string _inputText = "";
    private bool _isStreaming;
    private CancellationTokenSource? _cts;
    private ElementReference _scrollContainer;

    private async Task HandleKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Enter" && !e.ShiftKey && !string.IsNullOrWhiteSpace(_inputText))
        {
            await SendMessage();
        }
    }

    private async Task SendMessage()
    {
        // While a reply streams, the send button acts as stop. Cancelling only signals the running
        // call; its finally block does the cleanup.
        if (_isStreaming) { _cts?.Cancel(); return; }

        var text = _inputText.Trim();
        if (string.IsNullOrEmpty(text)) return;

        // The input is cleared before the first await so the bound textarea empties at once.
        _inputText = "";

        // Add user message
        _messages.Add(new AiChatMessage { Role = "user", Content = text });
        await OnMessageSent.InvokeAsync(text);

        // Start streaming
        _isStreaming = true;
        var cts = _cts = new CancellationTokenSource();

        // An empty placeholder reply is added first so the cursor shows before any chunk arrives.
        // Chunks are appended to this same object.
        var assistantMsg = new AiChatMessage { Role = "assistant", Content = "", IsStreaming = true };
        _messages.Add(assistantMsg);
        StateHasChanged();
        await ScrollToBottom();

        try
        {
            var contextMessages = BuildContextMessages();

            await foreach (var chunk in AidaClient.StreamAsync(contextMessages, cts.Token))
            {
                assistantMsg.Content += chunk;
                // InvokeAsync is used because the stream may resume off the renderer's context.
                await InvokeAsync(StateHasChanged);
                await ScrollToBottom();
            }
        }
        catch (OperationCanceledException) { /* user cancelled */ }
        catch (Exception ex)
        {
            // An error replaces any partial text already received.
            assistantMsg.Content = $"Error: {ex.Message}";
        }
        finally
        {
            // This runs after success, cancel or error, so OnResponseReceived always fires,
            // possibly with partial or error text. A newer call started after ClearChat keeps its
            // own streaming state and token source.
            assistantMsg.IsStreaming = false;
            if (_cts == cts)
            {
                _isStreaming = false;
                _cts = null;
            }
            cts.Dispose();
            await InvokeAsync(StateHasChanged);
            await OnResponseReceived.InvokeAsync(assistantMsg.Content);
        }
    }

    /// <summary>
    /// The system prompt is prepended here and never stored, so it is not shown and survives
    /// ClearChat. The empty streaming placeholder is left out.
    /// </summary>
    private IEnumerable<AiChatMessage> BuildContextMessages()
    {
        if (!string.IsNullOrEmpty(SystemPrompt))
        {
            return new[] { new AiChatMessage { Role = "system", Content = SystemPrompt! } }.Concat(_messages.Where(m => !m.IsStreaming || m.Content.Length > 0));
        }
        return _messages.Where(m => !m.IsStreaming || m.Content.Length > 0);
    }

    private void ClearChat()
    {
        // The cancelled call's finally block still runs afterwards and raises OnResponseReceived
        // for the removed reply.
        _cts?.Cancel();
        _messages.Clear();
        _isStreaming = false;
        StateHasChanged();
    }

    private async Task ScrollToBottom()
    {
        await JS.InvokeVoidAsync("melnoLiaScrollToBottom", _scrollContainer);
    }

    public void Dispose()
    {
        _cts?.Cancel();
        _cts?.Dispose();
    }
}
