/*
 * Sample models for the example host. Their attributes decide how the library builds each column
 * or form field: a date format, a named cell plugin, a hidden column, an old key that saved views
 * may still use, a money amount whose currency comes from another property, and validation rules.
 * `ListSource` serves a list as the grid's data. `StockPlugin` draws any column tagged "stock".
 */
using System.ComponentModel.DataAnnotations;
using MelnoLia.Controls.Attributes;
using MelnoLia.Controls.Interfaces;
using Microsoft.AspNetCore.Components;
using DisplayAttribute = MelnoLia.Controls.Attributes.DisplayAttribute;

namespace MelnoLia.Controls.Example.Models;

public class Product
{
    public string Name { get; set; } = "";
    public string Category { get; set; } = "";
    public decimal Price { get; set; }
    [Format("yyyy-MM-dd")]
    public DateTime Added { get; set; }
    /// <summary>
    /// The plugin name must match `StockPlugin.Name` for this cell to be drawn by it.
    /// </summary>
    [ControlPlugin("stock")]
    public int Stock { get; set; }
    [Hidden]
    public string Sku { get; set; } = "";
}

public class Order
{
    public int Number { get; set; }
    /// <summary>
    /// A saved view that still asks for "Client" is matched to this column.
    /// </summary>
    [SsFormerKey("Client")]
    public string Customer { get; set; } = "";
    /// <summary>
    /// Each row's currency code is read from its own `Currency` value, so rows can differ;
    /// `Validate` needs a column with that key.
    /// </summary>
    [Money(CodeFrom = nameof(Currency))]
    public decimal Total { get; set; }
    public string Currency { get; set; } = "GBP";
    public bool Paid { get; set; }
    [ControlPlugin("stock")]
    public int Items { get; set; }
    [Hidden]
    public string InternalNote { get; set; } = "";
}

/// <summary>The rows the stand-in list endpoint answers with.</summary>
public class Employee
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public int Age { get; set; }
    public string Department { get; set; } = "";
    public bool Remote { get; set; }
}

public enum Plan { Basic, Plus, Premium }

public class Applicant
{
    [Required, Display(Name = "Full name", Description = "As written on the passport")]
    public string Name { get; set; } = "";
    [Range(18, 99)]
    public int Age { get; set; }
    public Plan Plan { get; set; }
    /// <summary>
    /// `Display` here is the library's attribute, through the alias above; `ResourceKey` names the
    /// localized label.
    /// </summary>
    [Money("EUR"), Display(ResourceKey = "Amount", Order = 1)]
    public decimal Budget { get; set; }
    [StringLength(200), DataType(DataType.MultilineText)]
    public string? Notes { get; set; }
}

/// <summary>The caller's part of DataGrid: rows from a list.</summary>
public class ListSource<T>(List<T> items) : IDataSource<T>
{
    /// <summary>
    /// `AsQueryable` wraps the list rather than copying it, so later changes to the list show on
    /// the next load.
    /// </summary>
    public Task<IQueryable<T>> LoadAsync() => Task.FromResult(items.AsQueryable());
    public Task<int> CountAsync() => Task.FromResult(items.Count);
}

/// <summary>A cell plugin: a count drawn as a stock badge.</summary>
public class StockPlugin : IListControlPlugin
{
    public string Name => "stock";

    public RenderFragment Render(object value, ColumnContext context) => builder =>
    {
        builder.OpenElement(0, "strong");
        // Only a positive `int` gives a count: 3 gives "3 in stock". Zero, negatives and non-int
        // values all show "sold out".
        builder.AddContent(1, value is int count && count > 0 ? $"{count} in stock" : "sold out");
        builder.CloseElement();
    };
}
