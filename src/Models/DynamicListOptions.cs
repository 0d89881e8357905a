namespace MelnoLia.Controls.Models;

/// <summary>
/// Configuration options for DynamicList component
/// </summary>
public class DynamicListOptions
{
    /// <summary>
    /// Enable compact mode by default
    /// </summary>
    public bool Compact { get; set; } = true;

    /// <summary>
    /// Show the list title
    /// </summary>
    public bool ShowTitle { get; set; } = true;

    /// <summary>
    /// Show settings button
    /// </summary>
    public bool ShowSettingsButton { get; set; } = true;

    /// <summary>
    /// Show view switcher
    /// </summary>
    public bool ShowViewSwitcher { get; set; } = true;

    /// <summary>
    /// Enable view persistence
    /// </summary>
    public bool EnablePersistence { get; set; } = true;

    /// <summary>
    /// Enable view management (create, delete views)
    /// </summary>
    public bool EnableViewManagement { get; set; } = true;

    /// <summary>
    /// Enable virtual scrolling
    /// </summary>
    public bool EnableVirtualScrolling { get; set; }

    /// <summary>
    /// Allow paging
    /// </summary>
    public bool AllowPaging { get; set; } = true;

    /// <summary>
    /// Allow sorting
    /// </summary>
    public bool AllowSorting { get; set; } = true;

    /// <summary>
    /// Allow filtering
    /// </summary>
    public bool AllowFiltering { get; set; } = true;

    /// <summary>
    /// Allow grouping
    /// </summary>
    public bool AllowGrouping { get; set; }

    /// <summary>
    /// Allow column reordering
    /// </summary>
    public bool AllowColumnReorder { get; set; } = true;

    /// <summary>
    /// Allow row selection
    /// </summary>
    public bool AllowRowSelection { get; set; } = true;

    /// <summary>
    /// Default page size
    /// </summary>
    public int DefaultPageSize { get; set; } = 25;

    /// <summary>
    /// Theme to use
    /// </summary>
    public string Theme { get; set; } = "elegant";
}
