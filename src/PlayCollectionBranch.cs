/*
 * Routes a path down a tree of play-collection nodes: the first index picks a child and the rest
 * of the path goes to it. An empty path picks the first child, and an index past the end picks the
 * last.
 */
using UnityEngine;

public class PlayCollectionBranch : IPlayCollectionNode
{
	protected IPlayCollectionNode[] Children;
	
	public PlayCollectionBranch( IPlayCollectionNode[] children ) {
		this.Children = children;
	}
	
	public virtual PlayCollection GetPlays ( IndexPath path )
	{
		if ( this.Children == null || this.Children.Length == 0 ) {
			return null;
		} else {
			IndexPath subpath = path.SubPath(1);
			if ( path.Count == 0 ) {
				return this.Children[0].GetPlays(subpath);
			} else if ( path[0] >= this.Children.Length ) {
				return this.Children[this.Children.Length - 1].GetPlays(subpath);
			} else {
				return this.Children[path[0]].GetPlays(subpath);
			}
		}
	}
}
