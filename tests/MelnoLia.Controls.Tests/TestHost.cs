using MelnoLia.Controls.Extensions;
using MelnoLia.Globalization;
using Microsoft.Extensions.DependencyInjection;
using Radzen;

namespace MelnoLia.Controls.Tests;

/// <summary>
/// A bUnit context with the services a host registers: Radzen, localization, AddMelnoLiaControls,
/// the culture context and a rate-table converter. Radzen's own script calls are answered loosely.
/// A wait for a render allows ten seconds, since the test classes run side by side.
/// </summary>
public abstract class TestHost : BunitContext
{
    static TestHost() => DefaultWaitTimeout = TimeSpan.FromSeconds(10);

    protected TestHost()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddRadzenComponents();
        Services.AddLocalization();
        Services.AddMelnoLiaControls();
        Services.AddScoped<ICultureContext, CultureContext>();
        Services.AddSingleton<ICurrencyConverter>(new RateTableCurrencyConverter(
            new Dictionary<string, decimal> { ["GBP"] = 1m, ["EUR"] = 1.2m, ["USD"] = 1.25m }));
    }
}
