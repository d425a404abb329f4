/*
 * Status that owns a list of child statuses and disposes each child when it is released.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class M_CombinedStatus : M_Status
{
	public static ModelPropertyList<M_Status> _children = new ModelPropertyList<M_Status>();

	public CList<M_Status> children 
	{
		get => _children.Get(this);
        set => _children.Set(this, value);
    }

	protected override void Release()
	{
		base.Release();

		// Goes from the last child to the first, and the list is cleared only after every child
		// has been disposed.
		for (int i = children.Count - 1; i >= 0; i--)
		{
			children[i].Dispose();
		}
		children.Clear();
	}
}
