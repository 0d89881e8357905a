// Stand-in servers for the example host (start with: dotnet run --project stubs/StubServer --urls http://127.0.0.1:5080):
// - POST /aida/chat stands in for the AIDA chat service that AidaHttpClient streams from;
// - GET /api/employees stands in for a remote list endpoint that SsHttpDataSource queries.
using System.Text.Json;
using MelnoLia.Controls.Data;
using MelnoLia.Controls.Providers;
using MelnoLia.Controls.Query;

var app = WebApplication.CreateBuilder(args).Build();

app.MapPost("/aida/chat", async (ChatRequest request, HttpContext http) =>
{
    if (request.Messages is not { Count: > 0 })
    {
        http.Response.StatusCode = StatusCodes.Status400BadRequest;
        await http.Response.WriteAsync("No messages.");
        return;
    }

    // The reply is worked out from the conversation received, so a run can check what was sent.
    var lastUser = request.Messages.LastOrDefault(m => m.Role == "user")?.Content ?? "";
    var hasSystem = request.Messages.Any(m => m.Role == "system");
    var reply = $"You said \"{lastUser}\". I received {request.Messages.Count} messages "
        + (hasSystem ? "with a system prompt" : "without a system prompt") + $" for model {request.Model}.";

    http.Response.ContentType = "text/event-stream";
    var ct = http.RequestAborted;
    try
    {
        foreach (var word in reply.Split(' '))
        {
            await http.Response.WriteAsync($"data: {JsonSerializer.Serialize(word + " ")}\n\n", ct);
            await http.Response.Body.FlushAsync(ct);
            await Task.Delay(120, ct);
        }
        await http.Response.WriteAsync("data: [DONE]\n\n", ct);
    }
    catch (OperationCanceledException)
    {
        // The client stopped the stream.
    }
});

var employees = Enumerable.Range(1, 60).Select(i => new Employee
{
    Id = i,
    Name = $"Employee {i:00}",
    Age = 20 + i * 7 % 45,
    Department = new[] { "Sales", "Support", "Engineering" }[i % 3],
    Remote = i % 4 == 0,
}).ToList();
var employeeSource = new SsEnumerableDataSource<Employee>(employees, ReflectionDefinitionProvider.GetListDefinition(typeof(Employee)));

// Reads the query string SsQueryString.Encode writes: filter=Key:Operator:Value, sort=Key[ desc], skip, take.
app.MapGet("/api/employees", async (HttpRequest request, CancellationToken ct) =>
{
    var filters = request.Query["filter"].Select(f => f!.Split(':', 3))
        .Select(p => new SsFilter(p[0], Enum.Parse<SsFilterOperator>(p[1]), p[2])).ToList();
    var sorts = request.Query["sort"].Select(s => s!.Split(' '))
        .Select(p => new SsSort(p[0], p.Length > 1 && p[1] == "desc")).ToList();
    var skip = int.TryParse(request.Query["skip"], out var s) ? s : 0;
    var take = int.TryParse(request.Query["take"], out var t) ? t : int.MaxValue;
    var page = await employeeSource.QueryAsync(new SsQuery(filters, sorts, skip, take), ct);
    return Results.Json(page, SsQueryJson.Options);
});

app.Run();

record ChatMessage(string Role, string Content);
record ChatRequest(string? Model, string? Route, List<ChatMessage>? Messages);

class Employee
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public int Age { get; set; }
    public string Department { get; set; } = "";
    public bool Remote { get; set; }
}
