using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using MelnoLia.Controls.Query;

namespace MelnoLia.Controls.Data;

/// <summary>
/// <see cref="ISsDataSource{TItem}"/> that queries a remote endpoint over HTTP. The query (see
/// <see cref="SsQueryString"/>) is encoded into the request's query string and the response body is
/// deserialized to an <see cref="SsDataPage{TItem}"/> (see <see cref="SsQueryJson"/>). A non-success
/// status code throws via <see cref="HttpResponseMessage.EnsureSuccessStatusCode"/>.
/// </summary>
public sealed class SsHttpDataSource<TItem> : ISsDataSource<TItem>
{
    private readonly HttpClient _http;

    // The endpoint; may already carry a query string, in which case the SS parameters are appended after it with '&'
    // rather than a second '?'. The value is forwarded as configured (a relative path or a full URL).
    private readonly string _requestUri;

    /// <param name="http">The HTTP client to send the request with (callers typically obtain it from DI).</param>
    /// <param name="requestUri">A relative path like <c>"api/tasks/list"</c>, or a full URL; SS query parameters are appended.</param>
    public SsHttpDataSource(HttpClient http, string requestUri)
    {
        _http = http;
        _requestUri = requestUri;
    }

    public async Task<SsDataPage<TItem>> QueryAsync(SsQuery query, CancellationToken ct)
    {
        var qs = SsQueryString.Encode(query);

        // If Encode yields nothing, the URI is sent unchanged, so no stray '?' or '&' is appended.
        var url = qs.Length == 0
            ? _requestUri
            : _requestUri + (_requestUri.Contains('?') ? '&' : '?') + qs;

        using var response = await _http.GetAsync(url, ct).ConfigureAwait(false);
        // This throws HttpRequestException before the body is read, so error payloads are never
        // parsed as a page.
        response.EnsureSuccessStatusCode();

        var page = await response.Content
            .ReadFromJsonAsync<SsDataPage<TItem>>(SsQueryJson.Options, ct)
            .ConfigureAwait(false);

        // A JSON "null" body is treated as an empty page with a zero count.
        return page ?? new SsDataPage<TItem>(Array.Empty<TItem>(), 0);
    }
}
