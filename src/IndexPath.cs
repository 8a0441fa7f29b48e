/*
 * Represents a sequence of unsigned indices as a view from Start to the end of a shared array, so
 * SubPath can step down a tree without copying. GetWholePath recovers the full sequence. ToString,
 * Equals and GetHashCode look only at the visible part.
 */
using System;
using UnityEngine;
using System.Text;

public class IndexPath
{
	private uint[] Indices;
	private int Start;
	
	public IndexPath( params uint[] indices ) {
		this.Indices = indices;
	}
	
	public IndexPath( IndexPath root, params uint[] additionalIndices ) {
		// The new array holds the root's visible indices followed by the extra ones; e.g. root
		// 1-2-3 seen from Start 1 plus [7] gives 2-3-7.
		this.Indices = new uint[ (root.Indices.Length - root.Start) + additionalIndices.Length ];
		Array.Copy(root.Indices, root.Start, this.Indices, 0, root.Count);
		Array.Copy(additionalIndices, 0, this.Indices, root.Count, additionalIndices.Length);
	}
	
	public IndexPath( BelvarenTime time ) {
		this.Indices = new uint[] {
			(uint)time.Season,
			(uint)time.Series,
			(uint)time.Game,
			(uint)time.Period,
			(uint)time.Shot
		};
	}
	
	private IndexPath( uint[] indices, int start ) {
		this.Indices = indices;
		this.Start = start;
	}
	
	public uint this[uint index] { get { return this.Indices[this.Start + index]; } }
	public uint Count { get { return (uint)(this.Indices.Length - Start); } }
	
	public IndexPath SubPath( int index ) {
		if ( index + this.Start >= this.Indices.Length ) {
			// Past the end it returns a fresh empty path instead of a view whose Start lies beyond
			// the array, which would make the uint Count wrap around.
			return new IndexPath(new uint[0]);
		} else {
			return new IndexPath(this.Indices, this.Start + index);
		}
	}
	
	public IndexPath GetWholePath() {
		return new IndexPath(this.Indices, 0);
	}
	
	public override string ToString ()
	{
		StringBuilder builder = new StringBuilder();
		for ( int i = this.Start; i < this.Indices.Length; ++i ) {
			if ( i != this.Start ) {
				builder.Append('-');
			}
			builder.Append(this.Indices[i]);
		}
		return builder.ToString();
	}
	
	public override bool Equals (object obj)
	{
		IndexPath path = obj as IndexPath;
		if ( path != null ) {
			if ( path.Count != this.Count ) {
				return false;
			}
			for ( int i = 0; i < this.Count; ++i ) {
				if ( this.Indices[this.Start + i] != path.Indices[path.Start + i] ) {
					return false;
				}
			}
			return true;
		} else {
			return false;
		}
	}
	
	public override int GetHashCode ()
	{
		int hash = 0;
		for ( int i = this.Start; i < this.Indices.Length; ++i ) {
			// Polynomial hash over the visible indices only, matching Equals; e.g. 1-2 gives
			// 31*1+2 = 33.
			hash = 31 * hash + (int)this.Indices[i];
		}
		return hash;
	}
}
