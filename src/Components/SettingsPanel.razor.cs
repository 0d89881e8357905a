/*
 * Panel that lets the user toggle column visibility and save, delete, export, import, share or
 * reset a view. It passes changes to its parent through its callbacks, uses ViewPersistenceService
 * for the JSON form of a view, and uses JavaScript interop for downloading files, picking files
 * and writing to the clipboard.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MelnoLia.Controls.Models;
using MelnoLia.Controls.Services;
using System.Text.Json;

namespace MelnoLia.Controls.Components;

public partial class SettingsPanel
{
    [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
    [Inject] private ViewPersistenceService ViewPersistence { get; set; } = default!;
    
    [Parameter] public List<ColumnDefinition> Columns { get; set; } = new();
    [Parameter] public ViewDefinition? CurrentView { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }
    [Parameter] public EventCallback<(string PropertyName, bool Visible)> OnColumnVisibilityChanged { get; set; }
    [Parameter] public EventCallback<ViewDefinition> OnViewSave { get; set; }
    [Parameter] public EventCallback<string> OnViewDelete { get; set; }

    /// <summary>
    /// Set to true by OnCreateNewView and cleared by HandleViewSave before the new view is passed
    /// up.
    /// </summary>
    private bool _showViewManager;

    private void OnColumnVisibilityToggle(string propertyName, bool visible)
    {
        OnColumnVisibilityChanged.InvokeAsync((propertyName, visible));
    }

    private void OnCreateNewView()
    {
        _showViewManager = true;
    }

    private async Task OnSaveCurrentView()
    {
        if (CurrentView != null)
        {
            // Updates CurrentView in place with a timestamp and a ColumnState snapshot of each
            // column, so the parent receives the same object.
            CurrentView.UpdatedAt = DateTime.UtcNow;
            CurrentView.Columns = Columns.Select(c => new ColumnState
            {
                PropertyName = c.PropertyName,
                Visible = c.Visible,
                Order = c.Order,
                Width = c.Width
            }).ToList();
            
            await OnViewSave.InvokeAsync(CurrentView);
        }
    }

    private async Task OnDeleteCurrentView()
    {
        if (CurrentView != null)
        {
            await OnViewDelete.InvokeAsync(CurrentView.Id);
        }
    }

    private async Task HandleViewSave(ViewDefinition view)
    {
        _showViewManager = false;
        await OnViewSave.InvokeAsync(view);
    }

    private async Task OnExportView()
    {
        if (CurrentView == null) return;
        
        var json = ViewPersistence.ExportView(CurrentView);
        // Spaces become underscores, so a view named "My View" downloads as My_View_view.json.
        var fileName = $"{CurrentView.Name.Replace(" ", "_")}_view.json";
        
        // JsonSerializer.Serialize turns the JSON text and the file name into quoted JavaScript
        // string literals that can be embedded in the script, which downloads a Blob through a
        // temporary link and then releases its URL.
        await JSRuntime.InvokeVoidAsync("eval", $@"
            const blob = new Blob([{JsonSerializer.Serialize(json)}], {{ type: 'application/json' }});
            const url = URL.createObjectURL(blob);
            const a = document.createElement('a');
            a.href = url;
            a.download = {JsonSerializer.Serialize(fileName)};
            a.click();
            URL.revokeObjectURL(url);
        ");
    }

    private async Task OnImportView()
    {
        // The promise resolves with the chosen file's text once it has been read.
        var json = await JSRuntime.InvokeAsync<string>("eval", @"
            new Promise((resolve) => {
                const input = document.createElement('input');
                input.type = 'file';
                input.accept = '.json';
                input.onchange = (e) => {
                    const file = e.target.files[0];
                    const reader = new FileReader();
                    reader.onload = (event) => resolve(event.target.result);
                    reader.readAsText(file);
                };
                input.click();
            });
        ");

        // If the text is empty or ImportView returns null, nothing is saved.
        if (!string.IsNullOrEmpty(json))
        {
            var view = ViewPersistence.ImportView(json);
            if (view != null)
            {
                // A new Guid gives the imported view its own Id rather than the one stored in the
                // file.
                view.Id = Guid.NewGuid().ToString();
                await OnViewSave.InvokeAsync(view);
            }
        }
    }

    private async Task OnShareView()
    {
        if (CurrentView == null) return;
        
        var json = ViewPersistence.ExportView(CurrentView);
        await JSRuntime.InvokeVoidAsync("navigator.clipboard.writeText", json);
    }

    private void OnResetView()
    {
        // Only visibility is reset and order and width stay unchanged; StateHasChanged re-renders
        // because the columns were changed directly.
        foreach (var column in Columns)
        {
            column.Visible = true;
        }
        StateHasChanged();
    }
}
