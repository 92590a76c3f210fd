/*
 * Builds consecutive segments from a point list and scans two segment lists pair by pair,
 * returning the vector from the first pair that the two-segment DoFunction overload accepts.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MyMathHelp
{
	public partial class MultiSegmentFunction
	{
		public class Segment
		{
			public Vector2 StartPoint;
			public Vector2 EndPoint;
		}


		public static List<Segment> Build(List<Vector2> points)
		{
			List<Segment>re=new List<Segment>();
			// A list of n points gives n-1 segments; fewer than two points gives an empty list.
			for(int i=0;i<points.Count-1;i++)
			{
				Segment s = new Segment();
				s.StartPoint=points[i];
				s.EndPoint=points[i+1];
				re.Add(s);
			}
			return re;
		}

		public static Vector2 DoFunction(List<Segment> LineA,List<Segment> LineB)
		{
			Vector2 re = Vector2.zero;

			for(int i=0;i<LineA.Count;i++)
			{
				for(int j=0;j<LineB.Count;j++)
				{
					if(DoFunction(LineA[i],LineB[j],ref re))
					{
						return re;
					}
				}
			}

			return re;
		}

	}
}
