/*
 * Tests the AIDA streaming client and the agent chat components. `ChatHandler` stands in for the
 * network: it records the request and its body, then answers with scripted server-sent events.
 * When told to, it keeps the stream open so stopping and cancelling can be checked mid-reply.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using MelnoLia.Controls.Ai;
using MelnoLia.Controls.Extensions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace MelnoLia.Controls.Tests;

/// <summary>Answers with server-sent events, then, if told to, holds the stream open until cancelled.</summary>
public sealed class ChatHandler(HttpStatusCode status, string events, bool hold = false) : HttpMessageHandler
{
    public HttpRequestMessage? Request { get; private set; }
    public string Body { get; private set; } = "";

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        Request = request;
        // The body is read here, while the request is still alive. Each call overwrites it, which
        // lets one handler check two requests in turn.
        Body = await request.Content!.ReadAsStringAsync(ct);
        // A non-success status makes `EnsureSuccessStatusCode` throw before any event is read.
        return new HttpResponseMessage(status) { Content = new StreamContent(new HeldStream(Encoding.UTF8.GetBytes(events), hold)) };
    }

    private sealed class HeldStream(byte[] data, bool hold) : MemoryStream(data)
    {
        public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken ct = default)
        {
            var read = await base.ReadAsync(buffer, ct);
            // A read of zero means the scripted bytes are used up. Holding then waits until the
            // token is cancelled, which ends in an `OperationCanceledException` instead of
            // end-of-stream.
            if (read == 0 && hold) await Task.Delay(Timeout.Infinite, ct);
            return read;
        }
    }
}

public class AssistantTests : TestHost
{
    /// <summary>
    /// Two fragments, "Hello " and "there", that join to "Hello there", then the end marker.
    /// </summary>
    private const string Reply = "data: \"Hello \"\n\ndata: \"there\"\n\ndata: [DONE]\n\n";

    /// <summary>
    /// Built directly from options, with no container; with a null key no `Authorization` header is
    /// sent.
    /// </summary>
    private static AidaHttpClient Client(ChatHandler handler, string? key = null)
        => new(new HttpClient(handler), Options.Create(new AidaClientOptions { Endpoint = "http://127.0.0.1/chat", ApiKey = key, Model = "m1", Route = "r1" }));

    /// <summary>
    /// The typed client's primary handler is replaced, so chat calls made by rendered components
    /// reach the given handler.
    /// </summary>
    private void UseHandler(ChatHandler handler)
    {
        Services.AddMelnoLiaAi(o => o.Endpoint = "http://127.0.0.1/chat");
        Services.AddHttpClient<IAidaClient, AidaHttpClient>().ConfigurePrimaryHttpMessageHandler(() => handler);
    }

    [Fact]
    public async Task Agent_panel_streams_the_reply_with_the_system_prompt_and_scrolls_down()
    {
        var handler = new ChatHandler(HttpStatusCode.OK, Reply);
        UseHandler(handler);
        string? received = null;
        var cut = Render<SsAgentPanel>(p => p.Add(x => x.SystemPrompt, "Be brief").Add(x => x.OnResponseReceived, (string r) => received = r));

        cut.Find("textarea").Input("Hi");
        cut.Find(".ss-agent-panel__send-btn").Click();

        cut.WaitForAssertion(() => Assert.Equal("Hello there", received));
        Assert.Equal("Hello there", cut.Find(".ss-agent-panel__message--assistant .ss-agent-panel__bubble").TextContent.Trim());
        var sent = JsonDocument.Parse(handler.Body).RootElement.GetProperty("messages");
        // The system prompt must be sent first, ahead of the user's text.
        Assert.Equal(["system:Be brief", "user:Hi"], sent.EnumerateArray().Select(m => $"{m.GetProperty("role")}:{m.GetProperty("content")}"));
        // The panel asks the browser to scroll down through this JS function while a reply comes
        // in.
        Assert.NotEmpty(JSInterop.Invocations["melnoLiaScrollToBottom"]);

        await cut.Find(".ss-agent-panel__clear-btn").ClickAsync();
        cut.WaitForElement(".ss-agent-panel__empty");
    }

    [Fact]
    public void Agent_panel_shows_the_error_of_a_failing_service()
    {
        // A 500 with an empty body; the panel should show the failure as an assistant message
        // starting "Error: ".
        UseHandler(new ChatHandler(HttpStatusCode.InternalServerError, ""));
        var cut = Render<SsAgentPanel>();
        cut.Find("textarea").Input("Hi");
        // Enter in the text box sends, just as the button does.
        cut.Find("textarea").KeyDown(new Microsoft.AspNetCore.Components.Web.KeyboardEventArgs { Key = "Enter" });
        cut.WaitForAssertion(() => Assert.StartsWith("Error: ", cut.Find(".ss-agent-panel__message--assistant .ss-agent-panel__bubble").TextContent.Trim()));
    }

    [Fact]
    public async Task Agent_panel_stops_while_streaming()
    {
        // Only "partial" arrives and the stream stays open, so the panel remains in its streaming
        // state.
        UseHandler(new ChatHandler(HttpStatusCode.OK, "data: \"partial\"\n\n", hold: true));
        string? received = null;
        var cut = Render<SsAgentPanel>(p => p.Add(x => x.OnResponseReceived, (string r) => received = r));
        cut.Find("textarea").Input("Hi");
        cut.Find(".ss-agent-panel__send-btn").Click();
        cut.WaitForAssertion(() => Assert.Contains("partial", cut.Find(".ss-agent-panel__message--assistant").TextContent));
        // While streaming, the send button turns into a Stop button, and clicking it again
        // cancels.
        cut.WaitForAssertion(() => Assert.Equal("Stop", cut.Find(".ss-agent-panel__send-btn").GetAttribute("title")));

        await cut.Find(".ss-agent-panel__send-btn").ClickAsync();
        // After a stop, `OnResponseReceived` still gets the text received so far, and the typing
        // cursor goes away.
        cut.WaitForAssertion(() => Assert.Equal("partial", received));
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".ss-agent-panel__cursor")));
    }

    [Fact]
    public async Task AidaHttpClient_posts_model_route_and_key_and_yields_fragments_in_order()
    {
        // `event: x` and `: note` are skipped because they do not start with "data:". "b\nc" is
        // JSON-decoded to a real newline, and nothing after `[DONE]` is read. The reply is "a" +
        // "b\nc" = "ab\nc".
        var handler = new ChatHandler(HttpStatusCode.OK, "event: x\ndata: \"a\"\n\n: note\ndata: \"b\\nc\"\n\ndata: [DONE]\n\ndata: \"late\"\n\n");
        var reply = await Client(handler, "secret").ChatAsync([new AiChatMessage { Content = "Hi" }]);

        Assert.Equal("ab\nc", reply);
        Assert.Equal(HttpMethod.Post, handler.Request!.Method);
        Assert.Equal("Bearer secret", handler.Request.Headers.Authorization!.ToString());
        var body = JsonDocument.Parse(handler.Body).RootElement;
        Assert.Equal(("m1", "r1"), (body.GetProperty("model").GetString(), body.GetProperty("route").GetString()));

        // The same handler is reused without a key, so `Request` now holds a request with no
        // `Authorization` header.
        await Client(handler).ChatAsync([new AiChatMessage { Content = "Hi" }]);
        Assert.Null(handler.Request!.Headers.Authorization);
    }

    [Fact]
    public async Task AidaHttpClient_throws_on_a_failing_status_and_stops_when_cancelled()
    {
        // A 401 throws even with no messages, before any fragment is yielded.
        await Assert.ThrowsAsync<HttpRequestException>(() => Client(new ChatHandler(HttpStatusCode.Unauthorized, "")).ChatAsync([]));

        using var cts = new CancellationTokenSource();
        var fragments = new List<string>();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(async () =>
        {
            await foreach (var fragment in Client(new ChatHandler(HttpStatusCode.OK, "data: \"one\"\n\n", hold: true)).StreamAsync([], cts.Token))
            {
                fragments.Add(fragment);
                // Cancelling after the first fragment makes the next line read wait on the held
                // stream. That wait throws, so exactly one fragment is collected.
                cts.Cancel();
            }
        });
        Assert.Equal(["one"], fragments);
    }

    [Fact]
    public async Task Sidebar_and_bubble_open_and_close()
    {
        Services.AddSingleton<IAidaClient>(Client(new ChatHandler(HttpStatusCode.OK, "")));
        var opened = new List<bool>();
        var sidebar = Render<SsAgentSidebar>(p => p.Add(x => x.OnOpenChanged, (bool o) => opened.Add(o)));
        await sidebar.Find(".ss-agent-sidebar__tab").ClickAsync();
        Assert.Contains("ss-agent-sidebar--open", sidebar.Find(".ss-agent-sidebar").ClassName);
        await sidebar.Find(".ss-agent-sidebar__tab").ClickAsync();
        Assert.DoesNotContain("ss-agent-sidebar--open", sidebar.Find(".ss-agent-sidebar").ClassName);
        // Two tab clicks open and then close the sidebar, and report true then false.
        Assert.Equal([true, false], opened);

        var bubble = Render<SsBubbleChat>(p => p.Add(x => x.Position, "top-left"));
        // "top-left" maps to the "--tl" modifier class; the exact class string is compared.
        Assert.Equal("ss-bubble-chat  ss-bubble-chat--tl", bubble.Find(".ss-bubble-chat").ClassName);
        bubble.Find(".ss-bubble-chat__fab").Click();
        Assert.Contains("ss-bubble-chat--open", bubble.Find(".ss-bubble-chat").ClassName);
    }
}
