namespace MelnoLia.Controls.Models.Schema;

/// <summary>
/// A schema definition is internally inconsistent — a duplicate key, a dangling
/// reference, an attribute combination no browser could render. Thrown at
/// definition time rather than surfacing later as a blank cell.
/// </summary>
public sealed class SsDefinitionException : Exception
{
    /// <summary>Creates the exception with a message naming what is wrong, and where.</summary>
    public SsDefinitionException(string message) : base(message)
    {
    }
}
