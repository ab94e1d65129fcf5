/*
 * Keeps an ordered list of pooled elements, each holding a position, length, type and seed, that
 * can be added or removed at either end. Removing or clearing hands elements back to the shared
 * pool, so a removed element may be handed out again by a later Spawn.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpawnQueue
{
	public class Element : IReusable
	{
		public float pos;
		public float length;
		public int type;
		public int seed;
		
		/// <summary>
		/// Static, so one pool serves every queue.
		/// </summary>
		static Pool<Element> msPool = new Pool<Element>();
		public static Element Spawn()
		{
			return msPool.Spawn();
		}
		public static void Despawn(Element obj)
		{
			msPool.Despawn(obj);
		}
		public void Init(float pos, float length, int type, int seed)
		{
			this.pos = pos;
			this.length = length;
			this.type = type;
			this.seed = seed;
		}
		public void Reset()
		{
			pos = length = 0f;
			type = seed = 0;
		}
	}
	
	List<Element> mElements = new List<Element>();

	public void AddFirst( Element element ) 
	{
		mElements.Insert( 0, element );
	}
	
	public void AddLast( Element element ) 
	{
		mElements.Add( element );
	}
	
	public bool Empty 
	{
		get { return mElements.Count == 0; }
	}

	public void RemoveFirst() 
	{
		// The queue must not be empty, or the index is out of range and this throws.
		Element.Despawn(mElements[0]);
		mElements.RemoveAt( 0 );
	}
	
	public void RemoveLast() 
	{
		Element.Despawn(mElements[mElements.Count-1]);
		mElements.RemoveAt( mElements.Count - 1 );
	}
	
	public void Clear() 
	{
		for (int i=0 ; i<mElements.Count ; ++i) {
			Element.Despawn(mElements[i]);
		}
		mElements.Clear();
	}
	
	public Element First
	{
		get 
		{ 
			// Returns null when empty instead of throwing, unlike RemoveFirst.
			if(mElements.Count == 0) return null;
			return mElements[0];
		}
	}
	
	public Element Last
	{
		get 
		{
			if(mElements.Count == 0) return null;
			return mElements[mElements.Count-1];
		}
	}
}
