using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Options;

namespace MelnoLia.Controls.Ai;

/// <summary>
/// Typed HTTP client for AIDA's streaming chat endpoint. Posts the conversation with the
/// configured Model and Route to <see cref="AidaClientOptions.Endpoint"/> and reads the reply as
/// server-sent events: each <c>data:</c> line holds one JSON-encoded text fragment, and
/// <c>data: [DONE]</c> ends the reply.
/// </summary>
public sealed class AidaHttpClient : IAidaClient
{
    private readonly HttpClient _http;
    private readonly AidaClientOptions _options;

    public AidaHttpClient(HttpClient http, IOptions<AidaClientOptions> options)
    {
        _http = http;
        _options = options.Value;
    }

    /// <summary>
    /// Yields each fragment as it arrives. A non-success status throws
    /// <see cref="HttpRequestException"/> before anything is yielded; cancelling the token stops the
    /// read.
    /// </summary>
    public async IAsyncEnumerable<string> StreamAsync(IEnumerable<AiChatMessage> messages,
        [EnumeratorCancellation] CancellationToken ct = default)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, _options.Endpoint)
        {
            Content = JsonContent.Create(new
            {
                model = _options.Model,
                route = _options.Route,
                stream = true,
                messages = messages.Select(m => new { role = m.Role, content = m.Content }).ToList(),
            }),
        };
        // The key is optional, so an endpoint on this machine can be used without one.
        if (!string.IsNullOrEmpty(_options.ApiKey))
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _options.ApiKey);
        request.Headers.Accept.ParseAdd("text/event-stream");

        // ResponseHeadersRead lets the body be read while the service is still writing it.
        using var response = await _http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct);
        response.EnsureSuccessStatusCode();

        using var reader = new StreamReader(await response.Content.ReadAsStreamAsync(ct));
        while (await reader.ReadLineAsync(ct) is { } line)
        {
            // Blank lines end an event, and other fields (event:, id:) carry no text.
            if (!line.StartsWith("data:", StringComparison.Ordinal)) continue;
            var data = line["data:".Length..].Trim();
            if (data == "[DONE]") yield break;
            var fragment = JsonSerializer.Deserialize<string>(data);
            if (!string.IsNullOrEmpty(fragment)) yield return fragment;
        }
    }

    public async Task<string> ChatAsync(IEnumerable<AiChatMessage> messages, CancellationToken ct = default)
    {
        var reply = new StringBuilder();
        await foreach (var fragment in StreamAsync(messages, ct))
            reply.Append(fragment);
        return reply.ToString();
    }
}
