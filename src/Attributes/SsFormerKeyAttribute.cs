using System;

namespace MelnoLia.Controls.Attributes;

/// <summary>
/// A key the property was known by before a rename, so a saved view that still asks for the old
/// key is matched to this column. Repeat it for each former key.
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
public class SsFormerKeyAttribute : Attribute
{
  public string Key { get; }

  public SsFormerKeyAttribute(string key) => Key = key;
}
