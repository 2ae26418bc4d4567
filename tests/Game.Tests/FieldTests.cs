using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class FieldTests : FreshEngine
	{
		[Fact]
		public void PathGoesAroundAWall()
		{
			// 5x3 cells (MaskDataConverter's RLE, row y=0 first); R != 0 blocks: a wall at x=2 in rows 0 and 1.
			//   y2  . . . . .
			//   y1  . . # . .
			//   y0  S . # . G
			MaskDataAsset mask = ScriptableObject.CreateInstance<MaskDataAsset>();
			mask.maskTextFile = new TextAsset("Size:5,3\nR:0:2,1:1,0:4,1:1,0:7\nG:0:15\nB:0:15\n");
			Field.FieldManager field = new GameObject("field").AddComponent<Field.FieldManager>();
			field.mapMask = mask;
			field.imageSize = new Vector2(500f, 300f);
			field.mapScale = 0.01f;		// a cell is 1 world unit; cell (x, y) is centred at (x - 2, 0, y - 1)

			Vector3 start = new Vector3(-2f, 0f, -1f);
			Vector3 goal = new Vector3(2f, 0f, -1f);
			Stack<Vector3> path = field.PathFinding(start, goal);
			Assert.NotEmpty(path);
			Vector3 from = start;
			Vector3 last = start;
			foreach (Vector3 to in path)
			{
				for (int i = 0; i <= 20; i++)
				{
					Assert.False(field.IsHitMapMask(Vector3.Lerp(from, to, i / 20f)), "crosses the wall between " + from + " and " + to);
				}
				from = to;
				last = to;
			}
			Assert.Equal(goal, last);

			// a goal inside the wall: no path
			Assert.Empty(field.PathFinding(start, new Vector3(0f, 0f, -1f)));
		}
	}
}
