/*
 * Renders a button that switches the page between light and dark themes, keeping a local dark flag
 * that drives the thumb position, the sun or moon icon, the tooltip and the optional label. After
 * the first render it asks the MelnoLiaTheme script whether dark is active and re-renders with
 * that answer, so the light look shows until then. Each click flips the flag, asks the script to
 * apply the new theme, then reports the new value through OnThemeChanged. Script errors are
 * swallowed in both places, so the button keeps working from its own flag alone.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace MelnoLia.Controls.Components;

/// <summary>
/// Theme toggle switching between the light and dark themes
/// through the MelnoLiaTheme script.
/// </summary>
public class ThemeToggle : ComponentBase
{
    /// <summary>
    /// Used for both the initial theme query and each theme switch; JS interop is not available
    /// while a component is prerendering, so the query waits for OnAfterRenderAsync.
    /// </summary>
    [Inject] private IJSRuntime JS { get; set; } = default!;

    /// <summary>
    /// Use compact sizing (smaller toggle)
    /// </summary>
    [Parameter] public bool IsCompact { get; set; }

    /// <summary>
    /// Show the text label
    /// </summary>
    [Parameter] public bool ShowLabel { get; set; } = false;

    /// <summary>
    /// Callback when theme changes
    /// </summary>
    [Parameter] public EventCallback<bool> OnThemeChanged { get; set; }

    /// <summary>
    /// Starts false (light) and is read from the script only once, after the first render; a theme
    /// change made elsewhere on the page is not picked up here afterwards.
    /// </summary>
    private bool IsDark { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        // With IsCompact false the class string keeps a trailing space, which the browser ignores.
        builder.AddAttribute(1, "class", "ss-theme-toggle " + (IsCompact ? "ss-theme-toggle-compact" : ""));
        // Routing the click through EventCallback makes the component re-render once ToggleTheme
        // finishes, so the flipped flag shows without an explicit StateHasChanged.
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleTheme));
        // The tooltip names the mode a click will switch to, the opposite of the current one.
        builder.AddAttribute(3, "title", IsDark ? "Switch to light mode" : "Switch to dark mode");
        builder.AddAttribute(4, "aria-label", "Toggle theme");

        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "ss-theme-toggle-track");
        builder.OpenElement(7, "span");
        // The "dark" class slides the thumb right, by 22px normally or 18px in the compact
        // variant, per the styles below.
        builder.AddAttribute(8, "class", "ss-theme-toggle-thumb " + (IsDark ? "dark" : ""));
        // A moon is shown while dark and a sun while light; the two branches use different
        // sequence numbers, so the diff treats them as separate frames.
        if (IsDark)
        {
            builder.AddMarkupContent(9,
                "<svg class=\"ss-theme-icon\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\">" +
                "<path d=\"M21 12.79A9 9 0 1 1 11.21 3 7 7 0 0 0 21 12.79z\"></path></svg>");
        }
        else
        {
            builder.AddMarkupContent(10,
                "<svg class=\"ss-theme-icon\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\">" +
                "<circle cx=\"12\" cy=\"12\" r=\"5\"></circle>" +
                "<line x1=\"12\" y1=\"1\" x2=\"12\" y2=\"3\"></line>" +
                "<line x1=\"12\" y1=\"21\" x2=\"12\" y2=\"23\"></line>" +
                "<line x1=\"4.22\" y1=\"4.22\" x2=\"5.64\" y2=\"5.64\"></line>" +
                "<line x1=\"18.36\" y1=\"18.36\" x2=\"19.78\" y2=\"19.78\"></line>" +
                "<line x1=\"1\" y1=\"12\" x2=\"3\" y2=\"12\"></line>" +
                "<line x1=\"21\" y1=\"12\" x2=\"23\" y2=\"12\"></line>" +
                "<line x1=\"4.22\" y1=\"19.78\" x2=\"5.64\" y2=\"18.36\"></line>" +
                "<line x1=\"18.36\" y1=\"5.64\" x2=\"19.78\" y2=\"4.22\"></line></svg>");
        }
        builder.CloseElement();
        builder.CloseElement();

        // Unlike the tooltip, the label names the current theme, not the target one.
        if (ShowLabel)
        {
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "ss-theme-toggle-label");
            builder.AddContent(13, IsDark ? "Dark" : "Light");
            builder.CloseElement();
        }
        builder.CloseElement();

        // The style block is emitted after the button on every render; each rule gives a fallback
        // for its CSS variable, so the toggle still looks right without the theme stylesheet.
        builder.AddMarkupContent(14, """
            <style>
                .ss-theme-toggle {
                    display: inline-flex;
                    align-items: center;
                    gap: var(--ss-space-2, 0.5rem);
                    padding: var(--ss-space-2, 0.5rem);
                    background: transparent;
                    border: none;
                    cursor: pointer;
                    border-radius: var(--ss-radius-full, 9999px);
                    transition: all var(--ss-transition-fast, 150ms);
                }

                .ss-theme-toggle:hover {
                    background: var(--ss-bg-muted, rgba(0,0,0,0.05));
                }

                .ss-theme-toggle:focus-visible {
                    outline: 2px solid var(--ss-accent-500, #f59e0b);
                    outline-offset: 2px;
                }

                .ss-theme-toggle-track {
                    position: relative;
                    width: 52px;
                    height: 28px;
                    background: var(--ss-bg-muted, #e2e8f0);
                    border-radius: var(--ss-radius-full, 9999px);
                    padding: 3px;
                    transition: all var(--ss-transition-base, 200ms);
                    border: 1px solid var(--ss-border-subtle, #f1f5f9);
                }

                [data-theme="dark"] .ss-theme-toggle-track,
                .dark .ss-theme-toggle-track {
                    background: var(--ss-slate-700, #334155);
                    border-color: var(--ss-slate-600, #475569);
                }

                .ss-theme-toggle-thumb {
                    display: flex;
                    align-items: center;
                    justify-content: center;
                    width: 22px;
                    height: 22px;
                    background: white;
                    border-radius: 50%;
                    box-shadow: 0 1px 3px rgba(0,0,0,0.1), 0 1px 2px rgba(0,0,0,0.06);
                    transition: all var(--ss-transition-spring, 500ms cubic-bezier(0.34, 1.56, 0.64, 1));
                    transform: translateX(0);
                }

                .ss-theme-toggle-thumb.dark {
                    transform: translateX(22px);
                    background: var(--ss-slate-800, #1e293b);
                    box-shadow: 0 0 12px rgba(245, 158, 11, 0.3);
                }

                .ss-theme-icon {
                    width: 14px;
                    height: 14px;
                    color: var(--ss-accent-500, #f59e0b);
                    transition: all var(--ss-transition-fast, 150ms);
                }

                .ss-theme-toggle-thumb.dark .ss-theme-icon {
                    color: var(--ss-accent-400, #fbbf24);
                }

                .ss-theme-toggle-label {
                    font-family: var(--ss-font-display, inherit);
                    font-size: var(--ss-font-size-sm, 0.875rem);
                    font-weight: 500;
                    color: var(--ss-text-secondary, #475569);
                    min-width: 36px;
                }

                /* Compact variant */
                .ss-theme-toggle-compact .ss-theme-toggle-track {
                    width: 40px;
                    height: 22px;
                    padding: 2px;
                }

                .ss-theme-toggle-compact .ss-theme-toggle-thumb {
                    width: 18px;
                    height: 18px;
                }

                .ss-theme-toggle-compact .ss-theme-toggle-thumb.dark {
                    transform: translateX(18px);
                }

                .ss-theme-toggle-compact .ss-theme-icon {
                    width: 11px;
                    height: 11px;
                }
            </style>
            """);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Only the first render queries the script; later renders rely on the flag that
        // ToggleTheme maintains.
        if (firstRender)
        {
            // Any interop failure, such as a missing script, is swallowed and leaves the flag at
            // light.
            try
            {
                IsDark = await JS.InvokeAsync<bool>("MelnoLiaTheme.isDark");
                // Needed because changing state inside OnAfterRenderAsync does not trigger another
                // render by itself.
                StateHasChanged();
            }
            catch { }
        }
    }

    private async Task ToggleTheme()
    {
        // The flag is flipped before the script call, so the UI shows the new theme even if that
        // call fails.
        IsDark = !IsDark;

        try
        {
            // The script receives the string "dark" or "light" rather than the boolean.
            await JS.InvokeVoidAsync("MelnoLiaTheme.setTheme", IsDark ? "dark" : "light");
        }
        catch { }

        // Runs whether or not the script call succeeded; the parent gets true for dark and false
        // for light.
        await OnThemeChanged.InvokeAsync(IsDark);
    }
}
