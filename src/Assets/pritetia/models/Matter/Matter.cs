/*
 * Models a quantity of one substance with a mass, a temperature, a MatterType and a phase, with a
 * static stack that recycles instances through Creat and Delete. CheckMatterState derives the
 * phase by comparing Temperature with the type's melting and boiling points. BuildSegment turns
 * the current state into a piecewise energy-to-temperature curve, going up toward
 * GlobalConst.MaxTemperature or down toward MinTemperature. EnergyChange reads that curve at a
 * given energy to set a new temperature, and on a flat stretch it splits part of the mass off as a
 * second Matter in the neighbouring phase. The remaining methods derive energy, volume and gas
 * pressure from the current phase.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 所有物质的状态为当前状态
/// </summary>
public class Matter
{
    /// <summary>
    /// Ordered from coldest to hottest. CheckMatterState gives the two mixed states only when
    /// Temperature is exactly equal to the melting or boiling point.
    /// </summary>
    public enum MatterState
    {
        Solid, SolidAndLiquid, Liquid, LiquidAndGas, Gas
    }

    public float Temperature;


    /// <summary>
    /// CheckMatterState derives this from Temperature, but EnergyChange overwrites it after a
    /// split. GetVolume, GetTotalEnergy, BuildSegment and the pressure method all branch on it.
    /// </summary>
    public MatterState currentMatterState;

    /// <summary>
    /// Leaves matterType null, so it must be assigned before calling any method that reads melting
    /// point, heat or density.
    /// </summary>
    public Matter()
    {

    }

    /// <summary>
    /// Static pool shared by every Matter. Instances come back with whatever field values they had
    /// when they were deleted.
    /// </summary>
    private static Stack<Matter> caches = new Stack<Matter>();


    /// <summary>
    /// Pops a recycled instance when one exists, otherwise allocates. A recycled one keeps its old
    /// Temperature, Mass, matterType and state, so the caller must set all of them.
    /// </summary>
    public static Matter Creat()
    {
        if (caches.Count == 0)
            return new Matter();
        return caches.Pop();
    }

    /// <summary>
    /// Pushes without any check, so pushing the same object twice lets Creat hand it out twice, and
    /// a null pushed here is later returned by Creat.
    /// </summary>
    public static void Delete(Matter m)
    {
        caches.Push(m);
    }

    /// <summary>
    /// Held by reference. Clone copies the reference, so both parts of a split share one MatterType
    /// object.
    /// </summary>
    public MatterType matterType;

    //质量 , 单位为kg;
    public float Mass;

    /// <summary>
    /// Maps each state to a Chinese label. "Wrong" is returned only for an enum value outside the
    /// five defined members.
    /// </summary>
    public static string ConvertStateToString(MatterState ms)
    {
        switch (ms)
        {
            case MatterState.Gas:
                return "气体";
            case MatterState.LiquidAndGas:
                return "气液混合";
            case MatterState.Liquid:
                return "液体";
            case MatterState.SolidAndLiquid:
                return "固液混合";
            case MatterState.Solid:
                return "固体";
            default:
                return "Wrong";
        }
    }
    /// <summary>
    /// Accepts either the Chinese label or the enum member name, so it reverses
    /// ConvertStateToString. Null, "Wrong" or any unknown text falls through to Solid.
    /// </summary>
    public static MatterState ConvertStateFromString(string str)
    {
        switch (str)
        {
            case "气体":
            case "Gas":
                return MatterState.Gas;
            case "气液混合":
            case "LiquidAndGas":
                return MatterState.LiquidAndGas;
            case "液体":
            case "Liquid":
                return MatterState.Liquid;
            case "固液混合":
            case "SolidAndLiquid":
                return MatterState.SolidAndLiquid;
            case "固体":
            case "Solid":
                return MatterState.Solid;
        }
        return MatterState.Solid;
    }

    public Matter Clone()
    {
        // Shallow copy: value fields are duplicated and matterType is shared. The cast cannot fail
        // because this is a Matter.
        Matter m = this.MemberwiseClone() as Matter;
        return m;
    }

    /// <summary>
    /// With MeltingPoint 0 and BoilingPoint 100, the results are: -5 gives Solid, 0 gives
    /// SolidAndLiquid, 50 gives Liquid, 100 gives LiquidAndGas and 150 gives Gas. A NaN temperature
    /// fails every comparison and ends as Gas.
    /// </summary>
    public void CheckMatterState()
    {
        if(Temperature < matterType.MeltingPoint)
        {
            currentMatterState = MatterState.Solid;
        }
        else if(Temperature == matterType.MeltingPoint)
        {
            currentMatterState = MatterState.SolidAndLiquid;
        }else if(Temperature > matterType.MeltingPoint && Temperature < matterType.BoilingPoint)
        {
            currentMatterState = MatterState.Liquid;
        }else if(Temperature == matterType.BoilingPoint)
        {
            currentMatterState = MatterState.LiquidAndGas;
        }
        else
        {
            currentMatterState = MatterState.Gas;
        }
    }

    /// <summary>
    /// dEnergy > 0 吸热 否则释放热量
    /// </summary>
    public Matter EnergyChange(float dEnergy , List<MyMathHelp.MultiSegmentFunction.Segment> segments)
    {
        // Positive energy walks the heating curve. Zero or negative energy goes to the else
        // branch, where zero matches no segment and changes nothing.
        if(dEnergy > 0)
        {
            for(int i = 0; i < segments.Count; i++)
            {
                // The bounds are strict, so energy exactly at a breakpoint, or beyond the last
                // EndPoint.x, matches no segment and the method returns null without changing
                // anything.
                if(dEnergy > segments[i].StartPoint.x && dEnergy < segments[i].EndPoint.x)
                {
                    // A sloped segment is interpolated linearly. With segment (0,-10) to (20,0)
                    // and dEnergy 10, Temperature becomes -10 + 10*10/20 = -5. The null return
                    // means nothing split off.
                    if(segments[i].StartPoint.y != segments[i].EndPoint.y)
                    {
                        Temperature = segments[i].StartPoint.y + (segments[i].EndPoint.y - segments[i].StartPoint.y) * (dEnergy - segments[i].StartPoint.x) / (segments[i].EndPoint.x - segments[i].StartPoint.x);
                        CheckMatterState();
                        return null;
                    }
                    else
                    {
                        // A flat segment pins Temperature at the plateau. The share of the plateau
                        // covered becomes the share of mass that changes phase. For example, with
                        // plateau x 20..70 and dEnergy 45, the share is 25/50 = 0.5.
                        Temperature = segments[i].StartPoint.y;
                        float newMassPercent = (dEnergy - segments[i].StartPoint.x) / (segments[i].EndPoint.x - segments[i].StartPoint.x);
                        CheckMatterState();
                        //固体和液体混合
                        if (currentMatterState == MatterState.SolidAndLiquid)
                        {
                            // This object keeps the lower phase and the remaining mass. The clone
                            // takes Temperature and matterType from this object, then gets the
                            // converted mass and the upper phase. With Mass 1 and share 0.5, each
                            // part ends up with 0.5.
                            currentMatterState = MatterState.Solid;
                            float newMass = Mass * newMassPercent;
                            Mass = Mass * (1 - newMassPercent);
                            Matter m = this.Clone();
                            m.currentMatterState = MatterState.Liquid;
                            m.Mass = newMass;
                            return m;
                        }
                        else if(currentMatterState == MatterState.LiquidAndGas)
                        {
                            currentMatterState = MatterState.Liquid;
                            float newMass = Mass * newMassPercent;
                            Mass = Mass * (1 - newMassPercent);
                            Matter m = this.Clone();
                            m.currentMatterState = MatterState.Gas;
                            m.Mass = newMass;
                            return m;
                        }
                        else
                        {
                            // Reached when the plateau temperature is not exactly the melting or
                            // boiling point. Temperature has already been changed, and the loop
                            // goes on until it ends with null.
                            UnityEngine.Debug.LogError("状态错误 , 现在应该处于混合物 恒温状态");
                        }
                    }
                        
                }
            }
        }
        else
        {
            // The magnitude of the released energy indexes a cooling curve, whose x also rises
            // from 0, as BuildSegment(false) produces.
            float tEnergy = -dEnergy;
            for (int i = 0; i < segments.Count; i++)
            {
                if (tEnergy > segments[i].StartPoint.x && tEnergy < segments[i].EndPoint.x)
                {
                    if (segments[i].StartPoint.y != segments[i].EndPoint.y)
                    {
                        Temperature = segments[i].StartPoint.y + (segments[i].EndPoint.y - segments[i].StartPoint.y) * (tEnergy - segments[i].StartPoint.x) / (segments[i].EndPoint.x - segments[i].StartPoint.x);
                        CheckMatterState();
                        return null;
                    }
                    else
                    {
                        Temperature = segments[i].StartPoint.y;
                        float newMassPercent = (tEnergy - segments[i].StartPoint.x) / (segments[i].EndPoint.x - segments[i].StartPoint.x);
                        CheckMatterState();
                        //固体和液体混合
                        if (currentMatterState == MatterState.SolidAndLiquid)
                        {
                            // Mirror of the heating split: this object keeps the upper phase with
                            // (1 - share) of the mass, and the returned clone is the solid with
                            // the share that froze.
                            currentMatterState = MatterState.Liquid;
                            float newMass = Mass * newMassPercent;
                            Mass = Mass * (1 - newMassPercent);
                            Matter m = this.Clone();
                            m.currentMatterState = MatterState.Solid;
                            m.Mass = newMass;
                            return m;
                        }
                        else if (currentMatterState == MatterState.LiquidAndGas)
                        {
                            // This object stays gas with the remaining mass, and the clone carries
                            // the condensed share as liquid.
                            currentMatterState = MatterState.Gas;
                            float newMass = Mass * newMassPercent;
                            Mass = Mass * (1 - newMassPercent);
                            Matter m = this.Clone();
                            m.currentMatterState = MatterState.Liquid;
                            m.Mass = newMass;
                            return m;
                        }
                        else
                        {
                            UnityEngine.Debug.LogError("状态错误 , 现在应该处于混合物 恒温状态");
                        }
                    }

                }
            }
        }

        // Null means either that no segment contained the energy or that no split occurred.
        return null;
    }

    /// <summary>
    /// Gives the first phase boundary reached while cooling: the boiling point for gas and the
    /// melting point for liquid. Solid and mixed states get float.MinValue, meaning no boundary.
    /// </summary>
    public float GetMaxTempStateChange()
    {
        switch(currentMatterState)
        {
            case MatterState.Gas:
                return matterType.BoilingPoint;
            case MatterState.Liquid:
                return matterType.MeltingPoint;
        }
        return float.MinValue;
    }
    /// <summary>
    /// Gives the first phase boundary reached while heating. Gas and mixed states get
    /// float.MaxValue.
    /// </summary>
    public float GetMinTempStateChange()
    {
        switch (currentMatterState)
        {
            case MatterState.Solid:
                return matterType.MeltingPoint;
            case MatterState.Liquid:
                return matterType.BoilingPoint;
        }
        return float.MaxValue;
    }

    /// <summary>
    /// Sensible heat is measured from GlobalConst.AbsoluteZero, plus the latent heat of each
    /// transition already passed. With Mass 2, SpecificHeat 4, HeatOfFusion 300 and a temperature
    /// 10 above AbsoluteZero, a liquid gives 2*10*4 + 2*300 = 680. Mixed states give 0.
    /// </summary>
    public float GetTotalEnergy()
    {
        switch(currentMatterState)
        {
            case MatterState.Solid:
                return Mass *  (Temperature - GlobalConst.AbsoluteZero) * matterType.SpecificHeat;
            case MatterState.Liquid:
                return Mass *  (Temperature - GlobalConst.AbsoluteZero) * matterType.SpecificHeat + Mass * matterType.HeatOfFusion;
            case MatterState.Gas:
                return Mass *  (Temperature - GlobalConst.AbsoluteZero) * matterType.SpecificHeat + Mass * matterType.HeatOfFusion + Mass * matterType.HeatOfGasification;
        }
        return 0;
    }

    /// <summary>
    /// Mass divided by the kg/L density of the current phase, so the result is in litres. Gas and
    /// mixed states give 0.
    /// </summary>
    public float GetVolume()
    {
        if (currentMatterState == MatterState.Liquid)
            return Mass / matterType.DensityWhenLiquid;
        else if (currentMatterState == MatterState.Solid)
            return Mass / matterType.DensityWhenSolid;
        return 0f;
    }

    /// <summary>
    /// Uses the temperature and volume passed in, not this object's own Temperature field. Any
    /// non-gas state reports no pressure.
    /// </summary>
    public float GetGasPressure(float volume, float temperature)
    {
        if(currentMatterState != MatterState.Gas)
        {
            return 0f;
        }
        return GlobalConst.GetPressure(Mass, matterType.AtomicWeight, temperature, volume);

    }

    /// <summary>
    /// Returns points where x is the energy accumulated from 0 and y is the temperature. Sloped
    /// legs cost SpecificHeat*Mass*ΔT, and flat legs cost latent heat*Mass at the melting or
    /// boiling point. For example, a liquid at 20 with BoilingPoint 100, SpecificHeat 4, Mass 1 and
    /// HeatOfGasification 2000 gives (0,20), (320,100), (2320,100) and then a leg up to
    /// MaxTemperature.
    /// </summary>
    public List<MyMathHelp.MultiSegmentFunction.Segment> BuildSegment(bool add)
    {
        if (add)
        {
            switch (currentMatterState)
            {
                case MatterState.Gas:
                    {
                        UnityEngine.Vector2 point1 = new UnityEngine.Vector2(0, Temperature);
                        UnityEngine.Vector2 point2 = new UnityEngine.Vector2(point1.x + matterType.SpecificHeat * Mass * (GlobalConst.MaxTemperature - Temperature), GlobalConst.MaxTemperature);
                        List<UnityEngine.Vector2> vs = new List<UnityEngine.Vector2>();
                        vs.Add(point1);
                        vs.Add(point2);
                        return MyMathHelp.MultiSegmentFunction.Build(vs);
                    }
                case MatterState.Liquid:
                    {
                        UnityEngine.Vector2 point1 = new UnityEngine.Vector2(0, Temperature);
                        UnityEngine.Vector2 point2 = new UnityEngine.Vector2(point1.x + matterType.SpecificHeat * Mass * (matterType.BoilingPoint - Temperature), matterType.BoilingPoint);
                        UnityEngine.Vector2 point3 = new UnityEngine.Vector2(point2.x + matterType.HeatOfGasification * Mass, matterType.BoilingPoint);
                        UnityEngine.Vector2 point4 = new UnityEngine.Vector2(point3.x + matterType.SpecificHeat * Mass * (GlobalConst.MaxTemperature - point2.y), GlobalConst.MaxTemperature);
                        List<UnityEngine.Vector2> vs = new List<UnityEngine.Vector2>();
                        vs.Add(point1);
                        vs.Add(point2);
                        vs.Add(point3);
                        vs.Add(point4);
                        return MyMathHelp.MultiSegmentFunction.Build(vs);
                    }
                case MatterState.Solid:
                    {
                        UnityEngine.Vector2 point1 = new UnityEngine.Vector2(0, Temperature);
                        // point1.x is 0, so leaving it out of the sum gives the same x.
                        UnityEngine.Vector2 point2 = new UnityEngine.Vector2(matterType.SpecificHeat * Mass * (matterType.MeltingPoint - Temperature), matterType.MeltingPoint);
                        UnityEngine.Vector2 point3 = new UnityEngine.Vector2(point2.x + matterType.HeatOfFusion * Mass, matterType.MeltingPoint);
                        // Covers the whole liquid range from the melting point to the boiling
                        // point.
                        UnityEngine.Vector2 point4 = new UnityEngine.Vector2(point3.x + matterType.SpecificHeat * Mass * (matterType.BoilingPoint - matterType.MeltingPoint), matterType.BoilingPoint);
                        UnityEngine.Vector2 point5 = new UnityEngine.Vector2(point4.x + matterType.HeatOfGasification * Mass, matterType.BoilingPoint);
                        UnityEngine.Vector2 point6 = new UnityEngine.Vector2(point5.x + matterType.SpecificHeat * Mass * (GlobalConst.MaxTemperature - point4.y), GlobalConst.MaxTemperature);
                        List<UnityEngine.Vector2> vs = new List<UnityEngine.Vector2>();
                        vs.Add(point1);
                        vs.Add(point2);
                        vs.Add(point3);
                        vs.Add(point4);
                        vs.Add(point5);
                        vs.Add(point6);
                        return MyMathHelp.MultiSegmentFunction.Build(vs);
                    }
            }
        }
        else
        {
            switch (currentMatterState)
            {
                case MatterState.Gas:
                    {
                        UnityEngine.Vector2 point1 = new UnityEngine.Vector2(0, Temperature);
                        // Cooling from gas: first drop to the boiling point, then the condensation
                        // plateau, the liquid range, the freezing plateau, and finally the solid
                        // range down to MinTemperature.
                        UnityEngine.Vector2 point2 = new UnityEngine.Vector2(matterType.SpecificHeat * Mass * (Temperature - matterType.BoilingPoint), matterType.BoilingPoint);
                        UnityEngine.Vector2 point3 = new UnityEngine.Vector2(point2.x + matterType.HeatOfGasification * Mass, matterType.BoilingPoint);
                        UnityEngine.Vector2 point4 = new UnityEngine.Vector2(point3.x + matterType.SpecificHeat * Mass * (matterType.BoilingPoint - matterType.MeltingPoint), matterType.MeltingPoint);
                        UnityEngine.Vector2 point5 = new UnityEngine.Vector2(point4.x + matterType.HeatOfFusion * Mass, matterType.MeltingPoint);
                        // point4.y is the melting point, so this last leg spans the melting point
                        // down to GlobalConst.MinTemperature.
                        UnityEngine.Vector2 point6 = new UnityEngine.Vector2(point5.x + matterType.SpecificHeat * Mass * (point4.y - GlobalConst.MinTemperature), GlobalConst.MinTemperature);
                        List<UnityEngine.Vector2> vs = new List<UnityEngine.Vector2>();
                        vs.Add(point1);
                        vs.Add(point2);
                        vs.Add(point3);
                        vs.Add(point4);
                        vs.Add(point5);
                        vs.Add(point6);
                        return MyMathHelp.MultiSegmentFunction.Build(vs);
                    }
                case MatterState.Liquid:
                    {
                        UnityEngine.Vector2 point1 = new UnityEngine.Vector2(0, Temperature);
                        UnityEngine.Vector2 point2 = new UnityEngine.Vector2(point1.x + matterType.SpecificHeat * Mass * (Temperature - matterType.MeltingPoint), matterType.MeltingPoint);
                        UnityEngine.Vector2 point3 = new UnityEngine.Vector2(point2.x + matterType.HeatOfFusion * Mass, matterType.MeltingPoint);
                        UnityEngine.Vector2 point4 = new UnityEngine.Vector2(point3.x + matterType.SpecificHeat * Mass * (point2.y - GlobalConst.MinTemperature), GlobalConst.MinTemperature);
                        List<UnityEngine.Vector2> vs = new List<UnityEngine.Vector2>();
                        vs.Add(point1);
                        vs.Add(point2);
                        vs.Add(point3);
                        vs.Add(point4);
                        return MyMathHelp.MultiSegmentFunction.Build(vs);
                    }
                case MatterState.Solid:
                    {
                        UnityEngine.Vector2 point1 = new UnityEngine.Vector2(0, Temperature);
                        UnityEngine.Vector2 point2 = new UnityEngine.Vector2(point1.x + matterType.SpecificHeat * Mass * (Temperature - GlobalConst.MinTemperature), GlobalConst.MinTemperature);
                        List<UnityEngine.Vector2> vs = new List<UnityEngine.Vector2>();
                        vs.Add(point1);
                        vs.Add(point2);
                        return MyMathHelp.MultiSegmentFunction.Build(vs);
                    }
            }
        }
        // Reached for SolidAndLiquid and LiquidAndGas, which neither switch handles.
        return null;
    }
}
