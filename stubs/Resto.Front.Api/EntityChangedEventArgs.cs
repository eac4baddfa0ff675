/*
 * Stands in for the point-of-sale host's plugin API: a change notification carries the entity as
 * it is after the change.
 */
namespace Resto.Front.Api.Data.Common;

public class EntityChangedEventArgs<T>
{
	public EntityChangedEventArgs(T entity)
	{
		Entity = entity;
	}

	public T Entity { get; }
}
