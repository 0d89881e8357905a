// Stand-in for the MelnoLia.DynamicForms.Abstractions package (not served by any registry): only what MelnoLia.Controls uses.
namespace MelnoLia.DynamicForms.Abstractions;

/// <summary>Where a submission stands in its workflow.</summary>
public enum FormSubmissionStatus { Draft, Submitted, Approved, Rejected }

/// <summary>One filled-in form.</summary>
public sealed class FormSubmissionDto
{
    public Guid Id { get; set; }
    public FormSubmissionStatus Status { get; set; }
}

/// <summary>How a custom action's button is drawn.</summary>
public enum CustomActionButtonStyle { Primary, Secondary, Success, Danger, Warning, Info }

/// <summary>An action a definition offers on its submissions, from the listed statuses.</summary>
public sealed class FormCustomActionDto
{
    public string Key { get; set; } = "";
    public string Label { get; set; } = "";
    public string? Icon { get; set; }
    public int Order { get; set; }
    public bool IsEnabled { get; set; } = true;
    public bool IsDefault { get; set; }
    public CustomActionButtonStyle ButtonStyle { get; set; }
    public bool RequiresConfirmation { get; set; }
    public string? ConfirmationPrompt { get; set; }
    public List<FormSubmissionStatus> AllowedFromStatuses { get; set; } = new();
}

/// <summary>A request to run one custom action on one submission.</summary>
public sealed class InvokeCustomActionRequest
{
    public Guid SubmissionId { get; set; }
    public string CustomActionKey { get; set; } = "";
    public string? Note { get; set; }
}
