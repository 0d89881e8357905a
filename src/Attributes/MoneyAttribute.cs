/*
 * Marks a property as monetary, with an optional currency code from the constructor and a settable
 * CodeFrom string, both defaulting to null.
 */
using System;

namespace MelnoLia.Controls.Attributes;

[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
public class MoneyAttribute : Attribute
{
  public string? CurrencyCode { get; }
  public string? CodeFrom { get; set; }
  public MoneyAttribute(string? currencyCode = null) => CurrencyCode = currencyCode;
}
