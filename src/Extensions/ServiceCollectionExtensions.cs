using System;
using MelnoLia.Controls.Ai;
using Microsoft.Extensions.DependencyInjection;
using MelnoLia.Controls.Services;

namespace MelnoLia.Controls.Extensions;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddMelnoLiaControls(this IServiceCollection services)
    {
        // Scoped view state persistence.
        // Two registrations: the concrete type and the interface.
        // Both resolve to the same scoped instance.
        services.AddScoped<Services.ViewPersistenceService>();
        // A plain AddScoped<Interface, Implementation> would create a second, separate instance
        // per scope.
        services.AddScoped<Services.IViewPersistenceService>(
            sp => sp.GetRequiredService<Services.ViewPersistenceService>());

        // Singleton plugin registry
        services.AddSingleton<Services.PluginRegistry>();

        // Singleton column-definition cache for DynamicList
        services.AddSingleton<Services.ViewDefinitionCache>();

        // Scoped context-menu service
        services.AddScoped<Services.SilverContextMenu>();

        return services;
    }

    public static IServiceCollection AddMelnoLiaAi(this IServiceCollection services, Action<AidaClientOptions> configure)
    {
        // The configure delegate runs when the options are first resolved, not during this call.
        services.Configure(configure);
        // The typed client is registered transient and gets its HttpClient from the factory.
        services.AddHttpClient<IAidaClient, AidaHttpClient>();
        return services;
    }
}
