/*
 * Plain settable data for a saved list view: the entity it targets, per-column layout, optional
 * filters and sorts, page size and ownership flags. It holds no logic, and each nested state class
 * names its column by PropertyName.
 */
namespace MelnoLia.Controls.Models
{
    /// <summary>
    /// Serializable definition of a dynamic list view configuration.
    /// </summary>
    public class ViewDefinition
    {
        /// <summary>
        /// Each new instance gets a fresh GUID string unless a setter assigns another.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public required string Name { get; set; }
        public string? Description { get; set; }
        public required string EntityKey { get; set; }
        public List<ColumnState> Columns { get; set; } = new();
        /// <summary>
        /// Filters and Sorts may be null, unlike Columns, so readers must check for null.
        /// </summary>
        public List<FilterState>? Filters { get; set; }
        public List<SortState>? Sorts { get; set; }
        /// <summary>
        /// The default of 25 matches SsListCapabilities.DefaultPageSize.
        /// </summary>
        public int PageSize { get; set; } = 25;
        public bool IsDefault { get; set; }
        public bool IsPublic { get; set; }
        public string? OwnerId { get; set; }
        /// <summary>
        /// Both timestamps default to UTC construction time, and nothing here updates UpdatedAt on
        /// later changes.
        /// </summary>
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
    }

    public class ColumnState
    {
        public required string PropertyName { get; set; }
        public int Order { get; set; }
        public bool Visible { get; set; } = true;
        public int? Width { get; set; }
    }

    public class FilterState
    {
        public required string PropertyName { get; set; }
        public required string Operator { get; set; }
        public object? Value { get; set; }
    }

    public class SortState
    {
        public required string PropertyName { get; set; }
        public bool Descending { get; set; }
    }
}
