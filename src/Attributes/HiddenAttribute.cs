/*
 * Tags a property with a hidden-by-default flag, which is true unless false is passed to the
 * constructor.
 */
using System;

namespace MelnoLia.Controls.Attributes;

[AttributeUsage(
   AttributeTargets.Property,
   AllowMultiple = false
)]
public class HiddenAttribute : Attribute
{
  public bool HiddenByDefault { get; }
  public HiddenAttribute(bool hiddenByDefault = true)
  {
    HiddenByDefault = hiddenByDefault;
  }
}
