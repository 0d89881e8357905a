using Microsoft.Extensions.Localization;

namespace MelnoLia.Controls.Resources;

/// <summary>
/// Marker class for MelnoLia localized strings. Forces the assembly satellite
/// to ship <c>MelnoLia.Controls.Resources.SsStrings.{culture}.resx</c> locally
/// instead of relying on <c>*.Resources.resources.dll</c> appearing in the host's
/// <c>bin/</c>. Any consumer can then use the standard IStringLocalizer pattern:
/// <code>
/// public class OrderListComponent(IStringLocalizer&lt;SsStrings&gt; localizer)
/// {
///     string label = localizer["Filter"];
/// }
/// </code>
/// </summary>
public sealed class SsStrings;
