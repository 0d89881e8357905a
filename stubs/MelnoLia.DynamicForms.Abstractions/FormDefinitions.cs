// Stand-in for the MelnoLia.DynamicForms.Abstractions package (not served by any registry): only what MelnoLia.Controls uses.
namespace MelnoLia.DynamicForms.Abstractions;

/// <summary>The kind of input a field renders as.</summary>
public enum FormFieldType
{
    Text = 0,
    Number = 1,
    Date = 2,
    Select = 3,
    Money = 8,
    Toggle = 9,
}

/// <summary>One field of a form definition; <c>ConfigJson</c> carries the type's settings.</summary>
public sealed class FormFieldDefinitionDto
{
    public string Key { get; set; } = "";
    public string Label { get; set; } = "";
    public string? LabelResourceKey { get; set; }
    public string? LabelOverridesJson { get; set; }
    public string? HelpText { get; set; }
    public FormFieldType Type { get; set; }
    public int Order { get; set; }
    public bool IsRequired { get; set; }
    public string? ConfigJson { get; set; }
}

/// <summary>A form: its fields and the custom actions a submission of it offers.</summary>
public sealed class FormDefinitionDto
{
    public string Key { get; set; } = "";
    public string Title { get; set; } = "";
    public bool IsActive { get; set; }
    public List<FormFieldDefinitionDto> Fields { get; set; } = new();
    public List<FormCustomActionDto> CustomActions { get; set; } = new();
}
