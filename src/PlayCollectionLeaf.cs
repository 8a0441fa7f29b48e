/*
 * End node of the tree, returning its fixed collection whatever remains of the path.
 */
using UnityEngine;

public class PlayCollectionLeaf : IPlayCollectionNode
{
	private PlayCollection Plays;
	
	public PlayCollectionLeaf( PlayCollection plays ) {
		this.Plays = plays;
	}
	
	public PlayCollection GetPlays (IndexPath path)
	{
		return this.Plays;
	}
}
