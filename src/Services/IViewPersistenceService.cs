/*
 * Persists saved list views per entity key: listing them, getting the default, saving, deleting
 * and setting a default, plus converting a view to and from a string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelnoLia.Controls.Models;

namespace MelnoLia.Controls.Services
{
	public interface IViewPersistenceService
	{
		Task<List<ViewDefinition>> GetViewsAsync(string entityKey);
		/// <summary>
		/// May return null when the entity has no default view.
		/// </summary>
		Task<ViewDefinition?> GetDefaultViewAsync(string entityKey);
		Task SaveViewAsync(ViewDefinition view);
		Task DeleteViewAsync(string entityKey, string viewId);
		Task SetDefaultViewAsync(string entityKey, string viewId);
		string ExportView(ViewDefinition view);
		ViewDefinition ImportView(string json);
	}
}
