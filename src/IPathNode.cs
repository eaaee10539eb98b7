/// <summary>
/// A cell the path finding (SpatialAStar) can step on, given the search's context.
/// </summary>
public interface IPathNode<TUserContext> {
	bool IsWalkable(TUserContext inContext);
}
