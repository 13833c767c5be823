/*
 * Represents one map cell: its world position, its x/y indices and list index, neighbor cells by
 * list index, reachability flags and the set of actor tags on it. Adding the first actor tag
 * clears IsWeakReachable, and removing the last one sets it again. Equality and hashing use only
 * idx, so cells from different lists or copies compare equal when their idx matches.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Battle
{
	/// <summary>
	/// 地图格子
	/// </summary>
	[Serializable]
	public class MapGrid
	{
		public Vector2 GridPos;
		public int DragPointGroupIdx = 0;
		public int BackPointGroupIdx = 0;

		public int xi = 0;
		public int yi = 0;
		public int idx = 0;
		public int g = 0;
		public int h = 0;
		public int f = 0;

		public bool IsReachable = false;
		public bool IsWeakReachable = true; // 弱可达 候选可达
		
		public bool IsDragPoint = false;
		public bool IsBackPoint = false;
		
		public  MapGrid Parent = null;
		
		public int  AStarListState = 0;
		public List<int> Neighbors = new List<int>();

		public int TargetTag = 0;
		public List<int> ActorTagList = new List<int>();


		public MapGrid(int xi, int yi, Vector2 gridPos)
		{
			this.xi = xi;
			this.yi = yi;
			this.GridPos = gridPos;
		}

		public void	SetReachable(bool state)
		{
			SetReachable(state, 0);
		}

		/// <summary>
		/// Marking the cell unreachable stores targetTag, while marking it reachable always resets
		/// TargetTag to 0; the one-argument overload passes 0.
		/// </summary>
		public void	SetReachable(bool state, int targetTag)
		{
			if (!state)
				TargetTag = targetTag;
			else
				TargetTag = 0;

			this.IsReachable = state;
		}

		/// <summary>
		/// A duplicate tag is ignored, so each actor appears at most once and IsWeakReachable is
		/// only changed by a new tag.
		/// </summary>
		public void AddActorTag(int actorTag)
		{
			if (ActorTagList.Contains(actorTag))
				return;

			ActorTagList.Add(actorTag);
			IsWeakReachable = false;

			SetWeakReachable();
		}

		/// <summary>
		/// An unknown tag is ignored; IsWeakReachable returns to true only when the removed tag was
		/// the last one in the list.
		/// </summary>
		public void RemoveActorTag(int  actorTag)
		{
			bool flag = ActorTagList.Contains(actorTag);
			if (!flag)
				return;

			ActorTagList.Remove(actorTag);

			flag = ActorTagList.Count > 0;
			if (!flag)
				IsWeakReachable = true;

			SetWeakReachable();
		}

		public bool ContainActorTag(int actorTag)
		{
			return ActorTagList.Contains(actorTag);
		}


		void SetWeakReachable()
		{
		}


		/// <summary>
		/// Hash and equality both rest on idx, so any object whose GetHashCode returns this cell's
		/// idx counts as equal.
		/// </summary>
		public override int GetHashCode()
		{
			return this.idx;
		}

		public override bool Equals(object obj)
		{
			return obj.GetHashCode() == this.GetHashCode();
		}
	}

}
