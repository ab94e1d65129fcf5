/*
 * Pool keeps despawned objects on a stack and returns them last-in first-out. Despawn calls Reset
 * first, and Spawn constructs a new object when the stack is empty.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Pool<T> where T : IReusable, new()
{
	private Stack<T> mPool = new Stack<T>();

	public T Spawn()
	{
		if (mPool.Count == 0)
    	{
			T obj = default(T);
			if(obj == null)
				return new T();
			else
            {
				return obj;
			}
		}
		return mPool.Pop();
	}
	
	public void Despawn(T obj)
	{
		if (obj == null)
			return;

		obj.Reset();
		mPool.Push(obj);
	}
}
