/*
 * Plain data holders for chat messages, the tool calls a message may carry, and client connection
 * settings, with non-null defaults for most values.
 */
namespace MelnoLia.Controls.Ai;

public class AiChatMessage
{
    public string Role { get; set; } = "user";
    public string Content { get; set; } = "";
    /// <summary>
    /// Only code in this assembly can set IsStreaming; outside callers can only read it.
    /// </summary>
    public bool IsStreaming { get; internal set; }
    public List<AiToolCall>? ToolCalls { get; set; }
}

public class AiToolCall
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string? Arguments { get; set; }
}

public class AidaClientOptions
{
    public string Endpoint { get; set; } = "";
    public string? ApiKey { get; set; }
    public string Route { get; set; } = "auto";
    public string Model { get; set; } = "claude";
}
