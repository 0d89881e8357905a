/*
 * Loads items of T as a queryable sequence and counts them, both asynchronously.
 */
namespace MelnoLia.Controls.Interfaces;

public interface IDataSource<T>
{
    Task<IQueryable<T>> LoadAsync();
    Task<int> CountAsync();
}
