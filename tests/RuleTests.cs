/*
 * Checks the simulation's rules on small objects built by hand rather than in the played scene:
 * crossings of piecewise lines, a matter's state and energy along its temperature curve, mixing,
 * melting and gas removal in one cell, the gas law, and gas flow between two cells. Matters come
 * from MatterTypeConfig.AllMatters by name. Only the last test needs the engine, which it resets
 * and steps frame by frame.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using MyMathHelp;
using UnityEngine;
using Xunit;

// The rules the game rests on: the energy-temperature curves, matters, cells, gas laws and the simulation.
public class RuleTests
{
    /// <summary>
    /// Pairs the numbers into (x, y) points, so Line(0, 0, 4, 4) is a single segment and six
    /// numbers give two.
    /// </summary>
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
        // The diagonals of a 4 × 4 square cross at (2, 2). The next two pairs have no crossing:
        // the lines y = x and y = 3 - x meet at (1.5, 1.5), past the ends of both segments, and
        // the last two are parallel.
        Assert.True(MultiSegmentFunction.DoFunction(Line(0, 0, 4, 4)[0], Line(0, 4, 4, 0)[0], ref p));
        Assert.Equal(2f, p.x, 4);
        Assert.Equal(2f, p.y, 4);
        Assert.False(MultiSegmentFunction.DoFunction(Line(0, 0, 1, 1)[0], Line(3, 0, 2, 1)[0], ref p));
        Assert.False(MultiSegmentFunction.DoFunction(Line(0, 0, 4, 0)[0], Line(0, 1, 4, 1)[0], ref p));
        // A rising curve and a falling curve of several segments meet on the plateau of the first.
        var meet = MultiSegmentFunction.DoFunction(Line(0, -10, 10, 0, 30, 0, 40, 10), Line(0, 20, 40, -20));
        // The falling line is y = 20 - x, so on the plateau y = 0 from x = 10 to 30 it crosses at
        // x = 20.
        Assert.Equal(20f, meet.x, 3);
        Assert.Equal(0f, meet.y, 3);
    }

    const Matter.MatterState Solid = Matter.MatterState.Solid, Liquid = Matter.MatterState.Liquid, Gas = Matter.MatterState.Gas;

    static Matter Make(string name, float mass, float temperature, Matter.MatterState state)
    {
        return new Matter { matterType = MatterTypeConfig.AllMatters[name], Mass = mass, Temperature = temperature, currentMatterState = state };
    }

    static MatterGrid Grid(params Matter[] matters)
    {
        // Each matter goes in through AddMatter, so the cell settles its temperature after every
        // addition.
        var cell = new MatterGrid(0, 0);
        foreach (var m in matters) cell.AddMatter(m);
        return cell;
    }

    [Fact]
    public void StateStringsReadBothWays()
    {
        foreach (Matter.MatterState state in System.Enum.GetValues(typeof(Matter.MatterState)))
            Assert.Equal(state, Matter.ConvertStateFromString(Matter.ConvertStateToString(state)));
        Assert.Equal(Gas, Matter.ConvertStateFromString("Gas"));
        Assert.Equal(Liquid, Matter.ConvertStateFromString("Liquid"));
        // A string that names no state reads as Solid.
        Assert.Equal(Solid, Matter.ConvertStateFromString("plasma"));
    }

    [Fact]
    public void StateFollowsTemperatureAndEnergyCountsLatentHeats()
    {
        var water = Make("水", 1, 0, Solid);
        // 水 melts at 0 and boils at 100: on those exact temperatures it is in both states, between
        // them liquid.
        var expected = new[] { (-1f, Solid), (0f, Matter.MatterState.SolidAndLiquid), (50f, Liquid), (100f, Matter.MatterState.LiquidAndGas), (101f, Gas) };
        foreach (var (t, state) in expected)
        {
            water.Temperature = t;
            water.CheckMatterState();
            Assert.Equal(state, water.currentMatterState);
        }
        float solid = Make("水", 1, 0, Solid).GetTotalEnergy();
        // Energy is counted from absolute zero: 273.15 degrees times 4.2 for 1 kg of solid, then
        // 334 more as liquid and 2260 more again as gas.
        Assert.Equal(273.15f * 4.2f, solid, 1);
        Assert.Equal(solid + 334, Make("水", 1, 0, Liquid).GetTotalEnergy(), 1);
        Assert.Equal(solid + 334 + 2260, Make("水", 1, 0, Gas).GetTotalEnergy(), 1);
    }

    [Fact]
    public void MatterWarmsAlongASlopeAndSplitsOnAPlateau()
    {
        var ice = Make("水", 1, -10, Solid);
        var curve = ice.BuildSegment(true);
        // 21 divided by 4.2 is 5 degrees, from -10 to -5, with no split, so nothing is returned.
        Assert.Null(ice.EnergyChange(21, curve));
        Assert.Equal(-5f, ice.Temperature, 3);
        ice = Make("水", 1, -10, Solid);
        // 42 brings the ice to 0 and 167 is half of the 334 needed to melt, so a new 0.5 kg liquid
        // matter is returned and 0.5 kg of ice stays at 0.
        var melted = ice.EnergyChange(42 + 167, curve);
        Assert.Equal(Liquid, melted.currentMatterState);
        Assert.Equal(0.5f, melted.Mass, 3);
        Assert.Equal(Solid, ice.currentMatterState);
        Assert.Equal(0.5f, ice.Mass, 3);
        Assert.Equal(0f, ice.Temperature);
        // A liquid below its boiling point warms towards it.
        var water = Make("水", 1, 20, Liquid);
        Assert.Null(water.EnergyChange(42, water.BuildSegment(true)));
        Assert.Equal(30f, water.Temperature, 3);
        Assert.Equal(Liquid, water.currentMatterState);
    }

    [Fact]
    public void CellsMeltAndFreezeThroughEnergyChange()
    {
        var cell = Grid(Make("水", 1, -1, Solid));
        // 4.2 takes 1 kg from -1 to 0 and 167 melts half of it; -167 freezes it back, and -42
        // cools 1 kg by 10 degrees.
        Assert.True(cell.EnergyChange(4.2f + 167));
        Assert.Equal(0f, cell.Temperature);
        Assert.Equal(0.5f, cell.SolidMatter[0].Mass, 3);
        Assert.Equal(0.5f, cell.liquidMatterByBoil[0].Mass, 3);
        Assert.True(cell.EnergyChange(-167));
        Assert.Equal(1f, cell.SolidMatter[0].Mass, 3);
        cell.EnergyChange(-42);
        Assert.Equal(-10f, cell.Temperature, 2);
    }

    [Fact]
    public void AddedMatterSettlesWhereTheEnergyCurvesCross()
    {
        var cell = Grid(Make("水", 1, -10, Solid));
        cell.AddMatter(Make("水", 1, 50, Liquid));
        // Cooling the water from 50 to 0 gives 210; warming the ice from -10 to 0 uses 42, and the
        // other 168 melts 168 / 334 of it.
        float melted = 4.2f * (50 - 10) / 334;
        Assert.Equal(0f, cell.Temperature, 2);
        Assert.Equal(2f, cell.TotalMass, 3);
        Assert.Equal(1 - melted, cell.SolidMatter[0].Mass, 2);
        Assert.Equal(1 + melted, cell.liquidMatterByBoil[0].Mass, 2);
        // No state changes on the way: the plain average.
        cell = Grid(Make("水", 1, -10, Solid));
        cell.AddMatter(Make("水", 1, -20, Solid));
        // Two equal masses of one solid meet at the plain average, -15.
        Assert.Equal(-15f, cell.Temperature, 2);
    }

    [Fact]
    public void GasIsTakenByNamePartlyOrWholly()
    {
        var cell = Grid(Make("氧气", 0.3f, 0, Gas), Make("氮气", 0.98f, 0, Gas));
        // RemoveGasMatter returns what it could not take: 0 when there is enough, 0.3 of the 0.5
        // asked when only 0.2 is left, and the whole 0.1 for a gas that is absent. A gas taken
        // wholly leaves the list.
        Assert.Equal(0f, cell.RemoveGasMatter("氧气", 0.1f));
        Assert.Equal(0.2f, cell.GetMatterTypeMass("氧气"), 4);
        Assert.Equal(0.3f, cell.RemoveGasMatter("氧气", 0.5f), 4);
        Assert.Equal("氮气", Assert.Single(cell.GasMatter).matterType.Name);
        Assert.Equal(0.1f, cell.RemoveGasMatter("一氧化碳", 0.1f));
    }

    [Fact]
    public void PressureAndMassByPressureAgree()
    {
        Assert.Equal(GlobalConst.StandardPressure, GlobalConst.GetPressure(0.0899f, 2, 0, 1), 3);
        float pressure = GlobalConst.GetPressure(0.98f, 28, -5, 0.5f);
        // GetMassByGasPressure undoes GetPressure for the same molar mass, temperature and volume.
        Assert.Equal(0.98f, GlobalConst.GetMassByGasPressure(pressure, 28, -5, 0.5f), 4);
    }

    [Fact]
    public void GasFlowsFromHighToLowPressure()
    {
        Engine.Reset();
        string cell = "<OneGrid x=\"{0}\" y=\"0\" Temperature=\"20\"><Matter Name=\"氮气\" Mass=\"{1}\" MatterState=\"气体\" /></OneGrid>";
        // Two cells side by side, 2 and 0.5 of 氮气 at 20 degrees.
        string map = "<Map Width=\"2\" Height=\"1\">" + string.Format(cell, 0, 2) + string.Format(cell, 1, 0.5) + "</Map>";
        var scene = Scene.InitFrom(new MemoryStream(Encoding.UTF8.GetBytes(map)));
        // The simulation runs as an enumerator: each engine frame is followed by one MoveNext, and
        // ten of them move gas from the fuller cell to the other while the 2.5 total is kept.
        var steps = scene.UpdateCor();
        for (int i = 0; i < 10; i++)
        {
            Engine.RunFrame();
            steps.MoveNext();
        }
        float left = scene.GetGrid(0, 0).TotalGasMass, right = scene.GetGrid(1, 0).TotalGasMass;
        Assert.True(left < 1.9f && right > 0.6f);
        Assert.Equal(2.5f, left + right, 3);
    }
}
