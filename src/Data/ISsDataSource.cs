using System.Threading;
using System.Threading.Tasks;
using MelnoLia.Controls.Query;

namespace MelnoLia.Controls.Data;

/// <summary>
/// One call returns a page together with the total count of matches.
/// </summary>
public interface ISsDataSource<TItem>
{
	/// <summary>Executes paging/sort/filter/search and returns one page plus the
	/// total match count.</summary>
	Task<SsDataPage<TItem>> QueryAsync(SsQuery query, CancellationToken ct);
}
