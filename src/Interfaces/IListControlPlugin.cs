/*
 * Contract for a named plugin that renders a column value into a Blazor fragment.
 */
using Microsoft.AspNetCore.Components;

namespace MelnoLia.Controls.Interfaces;

public interface IListControlPlugin
{
	string Name { get; }
	RenderFragment Render(object value, ColumnContext context);
}
