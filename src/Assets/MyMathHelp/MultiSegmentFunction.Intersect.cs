/*
 * Tests two segments by the parametric cross-product method: each is its start plus t times its
 * direction, and a hit needs both parameters within [0, 1]. point is written only on a hit.
 */
using UnityEngine;

namespace MyMathHelp
{
	public partial class MultiSegmentFunction
	{
		//两条线段是否相交, 相交则给出交点; 平行的线段不相交
		public static bool DoFunction(Segment a,Segment b,ref Vector2 point)
		{
			double ax=a.EndPoint.x-a.StartPoint.x;
			double ay=a.EndPoint.y-a.StartPoint.y;
			double bx=b.EndPoint.x-b.StartPoint.x;
			double by=b.EndPoint.y-b.StartPoint.y;
			double cross=ax*by-ay*bx;
			if(cross==0)
			{
				return false;
			}
			double dx=b.StartPoint.x-a.StartPoint.x;
			double dy=b.StartPoint.y-a.StartPoint.y;
			double t=(dx*by-dy*bx)/cross;
			double u=(dx*ay-dy*ax)/cross;
			// Endpoints count: t or u of exactly 0 or 1 is a hit.
			if(t<0||t>1||u<0||u>1)
			{
				return false;
			}
			point=new Vector2((float)(a.StartPoint.x+ax*t),(float)(a.StartPoint.y+ay*t));
			return true;
		}
	}
}
