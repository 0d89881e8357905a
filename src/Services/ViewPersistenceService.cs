/*
 * Keeps saved view definitions for each entity key in browser localStorage through JS interop,
 * with an in-memory cache in front. Each change reads the list through GetViewsAsync, edits it in
 * place, caches it, then writes the whole list back as JSON under a key prefixed
 * "melnolia_views_". Write failures are swallowed, so the cache can run ahead of storage. Export
 * and import convert single views to and from JSON.
 */
using System.Text.Json;
using Microsoft.JSInterop;
using MelnoLia.Controls.Models;

namespace MelnoLia.Controls.Services;

public class ViewPersistenceService : IViewPersistenceService
{
    private readonly IJSRuntime _jsRuntime;
    private readonly Dictionary<string, List<ViewDefinition>> _memoryCache = new();
    // Entity keys whose stored views could not be read. Their storage is not written over, so a
    // change made to the empty list in their place does not erase the views stored there.
    private readonly HashSet<string> _unreadable = new();

    public ViewPersistenceService(IJSRuntime jsRuntime)
    {
        _jsRuntime = jsRuntime;
    }

    public async Task<List<ViewDefinition>> GetViewsAsync(string entityKey)
    {
        // Cached lists are returned as the same instance, so callers that edit them change the
        // cache.
        if (_memoryCache.TryGetValue(entityKey, out var cachedViews))
        {
            return cachedViews;
        }
        
        try
        {
            var storageKey = GetStorageKey(entityKey);
            var json = await _jsRuntime.InvokeAsync<string>("localStorage.getItem", storageKey);
            // A successful read clears an earlier failure mark, so writes for this key resume.
            _unreadable.Remove(entityKey);
            
            // When nothing is stored, a fresh empty list is returned and not cached, so the next
            // call reads storage again.
            if (!string.IsNullOrEmpty(json))
            {
                var views = JsonSerializer.Deserialize<List<ViewDefinition>>(json) ?? new List<ViewDefinition>();
                _memoryCache[entityKey] = views;
                return views;
            }
        }
        catch
        {
            // This is also reached when the stored JSON fails to deserialize, not only when the
            // interop call fails.
            _unreadable.Add(entityKey);
        }
        
        return new List<ViewDefinition>();
    }

    public async Task<ViewDefinition?> GetDefaultViewAsync(string entityKey)
    {
        var views = await GetViewsAsync(entityKey);
        return views.FirstOrDefault(v => v.IsDefault);
    }

    public async Task SaveViewAsync(ViewDefinition view)
    {
        var views = await GetViewsAsync(view.EntityKey);
        
        // Matching on Id makes a save an upsert: any old copy is removed and the new one is
        // appended, so an updated view moves to the end.
        var existingView = views.FirstOrDefault(v => v.Id == view.Id);
        if (existingView != null)
        {
            views.Remove(existingView);
        }
        
        view.UpdatedAt = DateTime.UtcNow;
        views.Add(view);
        
        _memoryCache[view.EntityKey] = views;
        
        try
        {
            var storageKey = GetStorageKey(view.EntityKey);
            var json = JsonSerializer.Serialize(views);
            if (!_unreadable.Contains(view.EntityKey))
                await _jsRuntime.InvokeVoidAsync("localStorage.setItem", storageKey, json);
        }
        catch
        {
        }
    }

    public async Task DeleteViewAsync(string entityKey, string viewId)
    {
        var views = await GetViewsAsync(entityKey);
        // An unknown viewId removes nothing, but the list is still cached and written back.
        views.RemoveAll(v => v.Id == viewId);
        
        _memoryCache[entityKey] = views;
        
        try
        {
            var storageKey = GetStorageKey(entityKey);
            var json = JsonSerializer.Serialize(views);
            if (!_unreadable.Contains(entityKey))
                await _jsRuntime.InvokeVoidAsync("localStorage.setItem", storageKey, json);
        }
        catch
        {
        }
    }

    public async Task SetDefaultViewAsync(string entityKey, string viewId)
    {
        var views = await GetViewsAsync(entityKey);
        
        foreach (var view in views)
        {
            // Every view whose Id matches becomes the default and all others are cleared, so an
            // unknown id leaves no default.
            view.IsDefault = view.Id == viewId;
        }
        
        _memoryCache[entityKey] = views;
        
        try
        {
            var storageKey = GetStorageKey(entityKey);
            var json = JsonSerializer.Serialize(views);
            if (!_unreadable.Contains(entityKey))
                await _jsRuntime.InvokeVoidAsync("localStorage.setItem", storageKey, json);
        }
        catch
        {
        }
    }

    public string ExportView(ViewDefinition view)
    {
        return JsonSerializer.Serialize(view, new JsonSerializerOptions { WriteIndented = true });
    }

    public ViewDefinition? ImportView(string json)
    {
        try
        {
            // Malformed JSON returns null instead of throwing.
            return JsonSerializer.Deserialize<ViewDefinition>(json);
        }
        catch
        {
            return null;
        }
    }

    private static string GetStorageKey(string entityKey)
    {
        return $"melnolia_views_{entityKey}";
    }
}
