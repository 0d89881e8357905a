/*
 * Attaches one required format string to a property, with at most one such attribute per property.
 */
using System;

namespace MelnoLia.Controls.Attributes
{
  [AttributeUsage(
   AttributeTargets.Property,
   AllowMultiple = false
   )]
  public class FormatAttribute : Attribute
  {
    public string FormatString { get; }

    public FormatAttribute(string formatString)
    {
      FormatString = formatString;
    }
  }
}
