/*
 * Builds and caches the column list for a row type by reading the public readable properties and
 * their display, format, hidden and plugin attributes. Each column carries a compiled getter from
 * the accessor cache, so row values can be read without reflection on every call.
 */
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Reflection;
using MelnoLia.Controls.Attributes;
using MelnoLia.Controls.Models;

namespace MelnoLia.Controls.Services;

/// <summary>
/// Caches view definitions and compiled property accessors for performance
/// </summary>
public class ViewDefinitionCache
{
    /// <summary>
    /// One column list per type. Every caller for the same type gets the same list instance back.
    /// </summary>
    private readonly ConcurrentDictionary<Type, List<ColumnDefinition>> _cache = new();
    private readonly ConcurrentDictionary<string, Delegate> _compiledAccessors = new();

    /// <summary>
    /// Gets or creates column definitions for a type
    /// </summary>
    public List<ColumnDefinition> GetOrCreateColumnDefinitions(Type type)
    {
        return _cache.GetOrAdd(type, CreateColumnDefinitions);
    }

    private List<ColumnDefinition> CreateColumnDefinitions(Type type)
    {
        var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead)
            .ToList();

        var columns = new List<ColumnDefinition>();

        foreach (var prop in properties)
        {
            var displayAttr = prop.GetCustomAttribute<DisplayAttribute>();
            var formatAttr = prop.GetCustomAttribute<FormatAttribute>();
            var hiddenAttr = prop.GetCustomAttribute<HiddenAttribute>();
            var pluginAttr = prop.GetCustomAttribute<ControlPluginAttribute>();

            // Only an explicit false excludes the property. A missing attribute keeps it.
            if (displayAttr?.AutoGenerateField == false)
                continue;

            var column = new ColumnDefinition
            {
                PropertyName = prop.Name,
                DisplayName = displayAttr?.Name ?? SplitCamelCase(prop.Name),
                PropertyType = prop.PropertyType,
                Order = displayAttr?.Order ?? 0,
                Visible = hiddenAttr?.HiddenByDefault != true,
                FormatString = formatAttr?.FormatString,
                PluginName = pluginAttr?.PluginName,
                PluginParameters = pluginAttr?.Parameters,
                ValueAccessor = GetCompiledAccessor(type, prop)
            };

            columns.Add(column);
        }

        // Properties without an Order fall back to 0. Ties sort by property name, so "Age" comes
        // before "Name".
        return columns.OrderBy(c => c.Order).ThenBy(c => c.PropertyName).ToList();
    }

    /// <summary>
    /// Creates a compiled property accessor for performance
    /// </summary>
    private Func<object, object?> GetCompiledAccessor(Type type, PropertyInfo property)
    {
        // The key joins the type's full name and the property name, so one compiled delegate is
        // shared per property.
        var key = $"{type.FullName}.{property.Name}";
        
        return (Func<object, object?>)_compiledAccessors.GetOrAdd(key, _ =>
        {
            var param = Expression.Parameter(typeof(object), "obj");
            // The cast throws if the object passed in is not of the declared type. The conversion
            // to object boxes value-type results.
            var castTo = Expression.Convert(param, type);
            var propertyAccess = Expression.Property(castTo, property);
            var castToObject = Expression.Convert(propertyAccess, typeof(object));
            var lambda = Expression.Lambda<Func<object, object?>>(castToObject, param);
            return lambda.Compile();
        });
    }

    /// <summary>
    /// Converts PascalCase to space separated words
    /// </summary>
    private static string SplitCamelCase(string input)
    {
        if (string.IsNullOrEmpty(input))
            return input;

        // An uppercase letter after the first character gets a leading space, so "FirstName"
        // becomes "First Name" and "ID" becomes "I D".
        return string.Concat(input.Select((x, i) => 
            i > 0 && char.IsUpper(x) ? $" {x}" : x.ToString()));
    }

    /// <summary>
    /// Clears the cache
    /// </summary>
    public void Clear()
    {
        _cache.Clear();
        _compiledAccessors.Clear();
    }
}
