/*
 * Declares a class with one protected method, Execute, whose body is empty.
 */
namespace MelnoLia.Controls;

public class _Imports
{
    protected void Execute() { }
}
