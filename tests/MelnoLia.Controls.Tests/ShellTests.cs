/*
 * Renders the page shell, mobile toolbar, profile menu, theme toggle, context menu and real-time
 * notification components, and checks the service registrations and field-label resolution they
 * depend on. Like the membership tests, each test drives a component through its markup and
 * records callbacks in lists or locals. JavaScript calls run in TestHost's loose mode; the theme
 * test sets up one result explicitly and then reads the recorded invocation. Where a component
 * updates asynchronously, the tests use WaitForAssertion instead of checking at once.
 */
using MelnoLia.Controls.Ai;
using MelnoLia.Controls.Components;
using MelnoLia.Controls.Extensions;
using MelnoLia.Controls.Localization;
using MelnoLia.Controls.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Radzen;
using Radzen.Blazor;

namespace MelnoLia.Controls.Tests;

public class ShellTests : TestHost
{
    [Fact]
    public async Task Page_shell_opens_and_closes_its_filter_sidebar_with_a_badge()
    {
        var changes = new List<bool>();
        // The sidebar starts open, and a filter count of 12 should show as '9+' on the badge.
        var cut = Render<SsPageShell>(p => p
            .Add(x => x.FilterContent, (RenderFragment)(b => b.AddContent(0, "filters")))
            .Add(x => x.BodyContent, (RenderFragment)(b => b.AddContent(0, "body")))
            .Add(x => x.ActiveFilterCount, 12)
            .Add(x => x.OnFilterOpenChanged, (bool o) => changes.Add(o)));

        Assert.Contains("is-open", cut.Find(".ss-page-shell__sidebar").ClassName);
        // The backdrop closes the sidebar and reports false; the floating button reopens it and
        // reports true.
        await cut.Find(".ss-page-shell__backdrop").ClickAsync();
        Assert.DoesNotContain("is-open", cut.Find(".ss-page-shell__sidebar").ClassName);
        Assert.Equal("9+", cut.Find(".ss-page-shell__filter-badge").TextContent);
        await cut.Find(".ss-page-shell__filter-fab").ClickAsync();
        Assert.Equal([false, true], changes);
    }

    [Fact]
    public async Task Mobile_toolbar_raises_back_and_filter_and_profile_menu_logs_out_or_stops_impersonating()
    {
        var calls = new List<string>();
        var bar = Render<SsMobileToolbar>(p => p.Add(x => x.Title, "Orders").Add(x => x.ShowBackButton, true).Add(x => x.FilterActiveCount, 3)
            .Add(x => x.OnBack, () => calls.Add("back")).Add(x => x.OnFilterToggle, () => calls.Add("filter")));
        Assert.Equal("3", bar.Find(".ss-mobile-toolbar__badge").TextContent);
        await bar.Find(".ss-mobile-toolbar__back").ClickAsync();
        await bar.Find(".ss-mobile-toolbar__filter-btn").ClickAsync();

        var menu = Render<SsProfileMenu>(p => p.Add(x => x.DisplayName, "ann lee").Add(x => x.IsImpersonated, true)
            .Add(x => x.OnLogout, () => calls.Add("logout")).Add(x => x.OnStopImpersonating, () => calls.Add("stop")));
        // Initials come out upper case from the lower-case 'ann lee'. Trim drops whitespace around
        // the text.
        Assert.Equal("AL", menu.Find(".ss-profile-trigger .ss-profile-initials").TextContent.Trim());
        menu.Find(".ss-profile-trigger").Click();
        Assert.Contains("Impersonated by Admin", menu.Find(".ss-profile-impersonation-info").TextContent);
        // The first danger item is stop-impersonating, and choosing it closes the dropdown, so the
        // menu is opened again before logout.
        await menu.FindAll(".ss-profile-item-danger")[0].ClickAsync();
        Assert.Empty(menu.FindAll(".ss-profile-dropdown"));
        menu.Find(".ss-profile-trigger").Click();
        await menu.FindAll("button.ss-profile-item").Last().ClickAsync();
        Assert.Equal(["back", "filter", "stop", "logout"], calls);
    }

    [Fact]
    public async Task Theme_toggle_reads_the_page_theme_and_sets_the_other()
    {
        // isDark answers true, so the label should settle on 'Dark' once the asynchronous read has
        // finished.
        JSInterop.Setup<bool>("MelnoLiaTheme.isDark").SetResult(true);
        bool? reported = null;
        var cut = Render<ThemeToggle>(p => p.Add(x => x.ShowLabel, true).Add(x => x.OnThemeChanged, (bool d) => reported = d));
        cut.WaitForAssertion(() => Assert.Equal("Dark", cut.Find(".ss-theme-toggle-label").TextContent));

        // A click sets the opposite theme: setTheme receives 'light' and the callback reports
        // false.
        await cut.Find("button").ClickAsync();
        Assert.Equal("light", JSInterop.Invocations["MelnoLiaTheme.setTheme"].Single().Arguments[0]);
        Assert.False(reported);
        Assert.Equal("Light", cut.Find(".ss-theme-toggle-label").TextContent);
    }

    [Fact]
    public async Task Context_menu_passes_the_chosen_value_from_a_right_click()
    {
        // The builder drops leading, repeated and trailing separators, hidden items and
        // AddIf(false), leaving Open, one separator with empty text, and Rename.
        var items = new ContextMenuBuilder()
            .Separator().Add("Open", "open_in_new", "open").Separator().Separator()
            .Add("Hidden", "lock", "hidden", visible: false).AddIf(false, "Never", "x", "never")
            .Add("Rename", "edit", "rename").Separator().Build();
        Assert.Equal(["Open", "", "Rename"], items.Select(i => i.Text));

        // The RadzenContextMenu host has to be rendered so that the service has somewhere to show
        // the menu.
        var menu = Render<RadzenContextMenu>();
        var menus = Services.GetRequiredService<SilverContextMenu>();
        string? chosen = null;
        var zone = Render<ContextMenuZone>(p => p
            .Add(x => x.ChildContent, (RenderFragment)(b => b.AddMarkupContent(0, "<span class=\"target\">here</span>")))
            .Add(x => x.OnContextMenu, (MouseEventArgs e) => menus.Show(e, items, v => { chosen = v; return Task.CompletedTask; })));

        zone.Find("div").ContextMenu();
        // Three list items: the two entries plus the separator.
        menu.WaitForAssertion(() => Assert.Equal(3, menu.FindAll("li").Count));
        await menu.FindAll("li").First(li => li.TextContent.Contains("Rename")).ClickAsync();
        Assert.Equal("rename", chosen);
    }

    [Fact]
    public void Real_time_notification_connects_and_shows_at_most_the_maximum()
    {
        var cut = Render<RealTimeNotification>(p => p.Add(x => x.MaxNotifications, 2).Add(x => x.PollingInterval, 10));
        cut.WaitForAssertion(() => Assert.Contains("Real-time updates active", cut.Markup), TimeSpan.FromSeconds(5));
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll(".notification-item").Count), TimeSpan.FromSeconds(5));
        // The sleep lets further polls run, and the count must stay at 2, so the limit holds
        // rather than only the first two having arrived.
        Thread.Sleep(200);
        Assert.Equal(2, cut.FindAll(".notification-item").Count);
    }

    [Fact]
    public void AddMelnoLiaControls_and_AddMelnoLiaAi_register_what_the_components_inject()
    {
        // The host's registrations (TestHost adds AddMelnoLiaControls), plus the assistant's.
        Services.AddMelnoLiaAi(o => o.Endpoint = "http://127.0.0.1/chat");
        var provider = Services.GetRequiredService<IServiceProvider>();
        using var scope = provider.CreateScope();

        // In one scope the concrete service and its interface resolve to the same instance, and
        // PluginRegistry is shared between the root and the scope.
        Assert.Same(scope.ServiceProvider.GetRequiredService<ViewPersistenceService>(), scope.ServiceProvider.GetRequiredService<IViewPersistenceService>());
        Assert.Same(provider.GetRequiredService<PluginRegistry>(), scope.ServiceProvider.GetRequiredService<PluginRegistry>());
        Assert.NotNull(scope.ServiceProvider.GetRequiredService<ViewDefinitionCache>());
        Assert.NotNull(scope.ServiceProvider.GetRequiredService<SilverContextMenu>());
        // AddMelnoLiaAi binds IAidaClient to AidaHttpClient.
        Assert.IsType<AidaHttpClient>(scope.ServiceProvider.GetRequiredService<IAidaClient>());
    }

    [Fact]
    public void Field_label_resolves_overrides_then_resource_then_default()
    {
        var localizer = Services.GetRequiredService<IStringLocalizer<Resources.SsStrings>>();
        var fr = new System.Globalization.CultureInfo("fr-FR");

        // The 'fr' override wins over the resource key. Without overrides the key 'Retry' yields
        // 'Retry', and a key with no resource falls back to the default text.
        Assert.Equal("Prénom", SsFieldLabel.From("First name", "Retry", """{"fr":"Prénom"}""").Resolve(fr, localizer));
        Assert.Equal("Retry", SsFieldLabel.From("First name", "Retry", null).Resolve(fr, localizer));
        Assert.Equal("First name", SsFieldLabel.From("First name", "NoSuchKey", null).Resolve(fr, localizer));

        // Whitespace-only key and overrides become null, and malformed JSON, an empty object or a
        // non-string value leave Overrides null.
        var blank = SsFieldLabel.From("Name", "  ", "  ");
        Assert.Equal((null, null), (blank.ResourceKey, blank.Overrides));
        Assert.Null(SsFieldLabel.From("Name", null, "{bad").Overrides);
        Assert.Null(SsFieldLabel.From("Name", null, "{}").Overrides);
        Assert.Null(SsFieldLabel.From("Name", null, """{"fr":1}""").Overrides);
    }
}
