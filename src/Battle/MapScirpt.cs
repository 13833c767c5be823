/*
 * Keeps the serialized list of map cells and, on the first grid-coordinate lookup, builds a 2D
 * array indexed by each cell's xi and yi. Formation slots for the left and right sides are lists
 * of cell indices: a slot number picks an entry in the runtime list, and that entry indexes
 * MapGridList. Reset points the runtime lists at the editor-set groups 0 and 1. Back-point lookup
 * maps a slot on one side to a slot on the other through fixed tables.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Battle
{
	[ExecuteInEditMode]
	public class MapScirpt : MonoBehaviour
	{
		/// <summary>
		/// 地图格子数组
		/// </summary>
		public List<MapGrid> MapGridList = new List<MapGrid>();

		/// <summary>
		/// Sized from MapDef's counts, so every cell's xi and yi must stay below WidthCount and
		/// HeigthCount or filling it throws.
		/// </summary>
		public MapGrid[,] MapGrid2dArray = new MapGrid[MapDef.WidthCount, MapDef.HeigthCount];

		/// <summary>
		/// 初始值在编辑器进行赋值 两边首发位置
		/// </summary>
		public List<int> DragGroup0Idxs = new List<int>();
		public List<int> DragGroup1Idxs = new List<int>();

		public List<int> DragGroup2Idxs = new List<int>();
		public List<int> DragGroup3Idxs = new List<int>();

		public List<int> RunTimeLeftDragGroupIdxs = new List<int>();
		public List<int> RunTimeRightDragGroupIdxs = new List<int>();

		public List<MapTilePos> LeftDragScripts = new List<MapTilePos>();
		public List<MapTilePos> RightDragScripts = new List<MapTilePos>();

		// 地图包围盒
		public Vector2 MapSize = new Vector2();

		// 地图镜头内缩放
		public float InitCamScale = 0.55f;
		// 地图编辑模式镜头缩放
		public float EditorCamScale = 0.43f;

		private bool m_helpArrayInit = false;
		
		public MapGrid GetMapGrid(int idx)
		{
			return this.MapGridList[idx];
		}

		/// <summary>
		/// The runtime lists become the same list instances as DragGroup0Idxs and DragGroup1Idxs,
		/// not copies, so any change made through one is seen through the other.
		/// </summary>
		public void Reset()
		{
			this.RunTimeLeftDragGroupIdxs = DragGroup0Idxs;
			this.RunTimeRightDragGroupIdxs = DragGroup1Idxs;
		}

		/// <summary>
		/// stanceIdx must be a valid slot in the runtime left list, and the value stored there must
		/// be a valid index into MapGridList.
		/// </summary>
		public MapGrid GetLeftMapGrid(int stanceIdx)
		{
			int mapGridIdx = this.RunTimeLeftDragGroupIdxs[stanceIdx];
			return this.GetMapGrid(mapGridIdx);
		}

		public MapGrid GetRightMapGrid(int stanceIdx)
		{
			int mapGridIdx = this.RunTimeRightDragGroupIdxs[stanceIdx];
			return this.GetMapGrid(mapGridIdx);
		}

		/// <summary>
		/// The map box is centered on the origin; for MapSize (100, 60) this returns (-50, -30),
		/// and GetRightTopPoint returns (50, 30).
		/// </summary>
		public Vector2 GetLeftBottomPoint()
		{
			return new Vector2(-this.MapSize.x / 2.0f, -this.MapSize.y / 2.0f);
		}
		
		public Vector2 GetRightTopPoint()
		{
			return new Vector2(this.MapSize.x / 2.0f, this.MapSize.y / 2.0f);
		}

		public MapGrid GetGrid(int xi, int yi)
		{
			// The array is filled only once, so cells added to MapGridList after the first call
			// here are not found by coordinates.
			if (!m_helpArrayInit)
				this.InitHelperArray();

			return this.MapGrid2dArray[xi, yi];
		}

		void InitHelperArray()
		{		
			this.m_helpArrayInit = true;
			for (int i = 0; i < this.MapGridList.Count; ++i)
			{
				MapGrid grid = MapGridList[i];
				this.MapGrid2dArray[grid.xi, grid.yi] = grid;
			}
		}

		/// <summary>
		/// 返回位置所在方位的背离点 如有 下标在左侧的
		/// </summary>
		public MapGrid GetBackPointGrid(bool srcIsLeft, int srcIdx)
		{
			// The source cell's slot on its own side is looked up in a table, and the result is a
			// slot in the opposite side's list. For example, left slot 4 maps to right slot 7, and
			// right slot 4 maps to left slot 1. Only slots 0 to 8 have entries, so a source in a
			// later slot throws KeyNotFoundException.
			Dictionary<int, int> sameEdgeToBackPointOffset = new Dictionary<int, int>()
			{
				{0, 5}, {2, 5}, {5, 5},
				{1, 7}, {4, 7}, {7, 7},
				{3, 8}, {6, 8}, {8, 8}
			};

			Dictionary<int, int> noSameEdgeToBackPointOffset = new Dictionary<int, int>()
			{
				{0, 0}, {2, 0}, {5, 0},
				{1, 1}, {4, 1}, {7, 1},
				{3, 2}, {6, 2}, {8, 2}
			};

			if (srcIsLeft)
			{
				int sideIdx =  this.RunTimeLeftDragGroupIdxs.IndexOf(srcIdx);
				// Returns null when srcIdx is not one of this side's formation cells.
				if (sideIdx == -1)
					return null;

				int targetIdx = this.RunTimeRightDragGroupIdxs[sameEdgeToBackPointOffset[sideIdx]];
				return this.GetMapGrid(targetIdx);
			}
			else
			{
				int sideIdx =  this.RunTimeRightDragGroupIdxs.IndexOf(srcIdx);
				if (sideIdx == -1)
					return null;

				int targetIdx = this.RunTimeLeftDragGroupIdxs[noSameEdgeToBackPointOffset[sideIdx]];
				return this.GetMapGrid(targetIdx);
			}
		}

		/// <summary>
		/// Clears actorTag from every neighbor of cell idx but not from cell idx itself.
		/// </summary>
		public void RemoveNeighborsActorTag(int idx, int actorTag)
		{
			List<int> neighbors = this.GetMapGrid(idx).Neighbors;
			for (int i = 0; i < neighbors.Count; ++i)
			{
				this.GetMapGrid(neighbors[i]).RemoveActorTag(actorTag);
			}
		}
	}
}
