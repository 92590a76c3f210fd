using System.Collections.Generic;
using MyMathHelp;
using UnityEngine;
using Xunit;

// The rules under the jobs: the energy-temperature curves, matters, cells, gas laws and the simulation.
public class RuleTests
{
    static List<MultiSegmentFunction.Segment> Line(params float[] xy)
    {
        var points = new List<Vector2>();
        for (int i = 0; i < xy.Length; i += 2) points.Add(new Vector2(xy[i], xy[i + 1]));
        return MultiSegmentFunction.Build(points);
    }

    [Fact]
    public void SegmentsCrossWhereTheyMeetAndNotWhenApartOrParallel()
    {
        var p = Vector2.zero;
        Assert.True(MultiSegmentFunction.DoFunction(Line(0, 0, 4, 4)[0], Line(0, 4, 4, 0)[0], ref p));
        Assert.Equal(2f, p.x, 4);
        Assert.Equal(2f, p.y, 4);
        Assert.False(MultiSegmentFunction.DoFunction(Line(0, 0, 1, 1)[0], Line(3, 0, 2, 1)[0], ref p));
        Assert.False(MultiSegmentFunction.DoFunction(Line(0, 0, 4, 0)[0], Line(0, 1, 4, 1)[0], ref p));
        // A rising curve and a falling curve of several segments meet on the plateau of the first.
        var meet = MultiSegmentFunction.DoFunction(Line(0, -10, 10, 0, 30, 0, 40, 10), Line(0, 20, 40, -20));
        Assert.Equal(20f, meet.x, 3);
        Assert.Equal(0f, meet.y, 3);
    }
}
