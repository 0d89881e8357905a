/*
 * Edits an existing grid view or builds a new one for an entity. Incoming parameters seed the
 * private form fields, checkbox toggles change the set of selected column names, and the save
 * handler writes the fields back into a view. That view goes to the OnSave callback. When
 * CurrentView is given, that same object is changed in place rather than copied.
 */
using Microsoft.AspNetCore.Components;
using Radzen.Blazor;
using MelnoLia.Controls.Models;

namespace MelnoLia.Controls.Components;

public partial class ViewManager
{
    [Parameter] public string EntityKey { get; set; } = string.Empty;
    [Parameter] public List<ColumnDefinition> Columns { get; set; } = new();
    [Parameter] public ViewDefinition? CurrentView { get; set; }
    [Parameter] public EventCallback<ViewDefinition> OnSave { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }

    private bool IsEditMode => CurrentView != null;

    private string _viewName = string.Empty;
    private string _viewDescription = string.Empty;
    private bool _isDefault = false;
    private bool _isPublic = false;
    private int _pageSize = 25;
    private HashSet<string> _selectedColumns = new();

    /// <summary>
    /// Runs on every parameter update and overwrites unsaved edits. With no CurrentView, only the
    /// column selection is reset and the other fields keep their earlier values.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (CurrentView != null)
        {
            _viewName = CurrentView.Name;
            _viewDescription = CurrentView.Description ?? string.Empty;
            _isDefault = CurrentView.IsDefault;
            _isPublic = CurrentView.IsPublic;
            _pageSize = CurrentView.PageSize;
            // In edit mode the selection comes from the saved view's visible columns, not from the
            // Columns parameter.
            _selectedColumns = CurrentView.Columns
                .Where(c => c.Visible)
                .Select(c => c.PropertyName)
                .ToHashSet();
        }
        else
        {
            _selectedColumns = Columns.Where(c => c.Visible).Select(c => c.PropertyName).ToHashSet();
        }

        base.OnParametersSet();
    }

    /// <summary>
    /// Because the selection is a set, adding a name twice or removing an absent one changes
    /// nothing.
    /// </summary>
    private void ToggleColumn(string propertyName, bool selected)
    {
        if (selected)
        {
            _selectedColumns.Add(propertyName);
        }
        else
        {
            _selectedColumns.Remove(propertyName);
        }
    }

    private async Task OnSaveClick()
    {
        var view = CurrentView ?? new ViewDefinition
        {
            EntityKey = EntityKey,
            Name = _viewName,
            CreatedAt = DateTime.UtcNow
        };

        view.Name = _viewName;
        // Blank or whitespace-only text is stored as null.
        view.Description = string.IsNullOrWhiteSpace(_viewDescription) ? null : _viewDescription;
        view.IsDefault = _isDefault;
        view.IsPublic = _isPublic;
        view.PageSize = _pageSize;
        view.UpdatedAt = DateTime.UtcNow;

        // Update columns
        view.Columns = Columns.Select((c, index) => new ColumnState
        {
            PropertyName = c.PropertyName,
            Visible = _selectedColumns.Contains(c.PropertyName),
            Order = index,
            Width = c.Width
        }).ToList();

        // Column state is rebuilt in Columns order, so the third column gets Order 2. Selected
        // names missing from Columns are dropped.
        await OnSave.InvokeAsync(view);
    }
}
