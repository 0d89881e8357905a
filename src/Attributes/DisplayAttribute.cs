using System;

namespace MelnoLia.Controls.Attributes;

[AttributeUsage(
   AttributeTargets.Property,
   AllowMultiple = false
)]
public class DisplayAttribute : Attribute
{
	public string? Name { get; set; }
	public string? Description { get; set; }
	/// <summary>
	/// Defaults to zero, and AutoGenerateField defaults to true, so unmarked properties keep
	/// default behaviour.
	/// </summary>
	public int Order { get; set; } = 0;
	public string? ResourceKey { get; set; }
	public bool AutoGenerateField { get; set; } = true;
}
