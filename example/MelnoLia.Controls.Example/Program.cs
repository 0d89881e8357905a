/*
 * Builds the example host. It registers interactive server components, Radzen, localization and
 * the MelnoLia controls. It then adds a per-user culture context, a currency converter fed from
 * the "CurrencyRates" section, AI options bound from "Aida" and a named list client.
 */
using MelnoLia.Controls.Example.Components;
using MelnoLia.Controls.Extensions;
using MelnoLia.Globalization;
using Radzen;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddRadzenComponents();
builder.Services.AddLocalization();
builder.Services.AddMelnoLiaControls();
// Scoped, so each user's display currency stays separate.
builder.Services.AddScoped<ICultureContext, CultureContext>();
builder.Services.AddSingleton<ICurrencyConverter>(new RateTableCurrencyConverter(
    builder.Configuration.GetSection("CurrencyRates").Get<Dictionary<string, decimal>>()!));
builder.Services.AddMelnoLiaAi(options => builder.Configuration.GetSection("Aida").Bind(options));
builder.Services.AddHttpClient("ListApi", client => client.BaseAddress = new Uri(builder.Configuration["ListApi:BaseAddress"]!));

var app = builder.Build();

app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();

app.Run();
