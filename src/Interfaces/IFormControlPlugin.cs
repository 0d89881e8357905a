/*
 * Contract for a named plugin that renders a control from a FormContext.
 */
using Microsoft.AspNetCore.Components;

namespace MelnoLia.Controls.Interfaces;

public interface IFormControlPlugin
{
    string Name { get; }
    RenderFragment Render(FormContext context);
}
