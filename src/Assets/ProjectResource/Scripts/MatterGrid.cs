/*
 * Simulates one grid cell as a mix of matters that share a single temperature, with heat moving
 * them between solid, liquid and gas. AddMatter merges incoming matter by type and state and keeps
 * the phase lists sorted so that index 0 of each is the next to change. When the incoming
 * temperature differs, AverageMatterTemperature uses the BuildSegment energy curves and
 * EnergyChange to find a common temperature across phase changes. EnergyChange heats or cools up
 * to the nearest transition, then hands the rest to MeltOrBoiling or FreezOrLiquefaction and
 * recurses on any leftover. Totals, averages, transition bounds and pressure are cached, and
 * CalcDirty rebuilds them lazily whenever a mutating method has set _dirty.
 */
using System;
using System.Collections.Generic;
using MyMathHelp;
using UnityEngine;

public class MatterGrid
{
    private int _x;
    private int _y;

    /// <summary>
    /// Kept outside Matters and GasMatter with zero mass at first; GetGasPressure adds its pressure
    /// on top of the listed gases.
    /// </summary>
    public Matter ShuiZhengQi;   // 为了给堕落空气计算气压的时候用的

    public float PM25;
    public float PM10;

    public bool LockTemperature;// 阻止温度改变（感觉只有太阳这种无穷大才能用这个）
    public bool CannotDig;
    public List<Matter> LockedAir;
    public bool LockAir;


    public int X => _x;
    public int Y => _y;

    /// <summary>
    /// AddMatter merges by type plus state, and the phase lists below hold these same object
    /// references, so a mass change made through either view is seen by both.
    /// </summary>
    public List<Matter> Matters = new List<Matter>();
    /// <summary>
    /// Ascending melting point, so index 0 is the solid that MeltOrBoiling and CalcDirty treat as
    /// melting first.
    /// </summary>
    public List<Matter> SolidMatter = new List<Matter>();   // 有序的固体，上面的固体最先熔化
    /// <summary>
    /// Re-sorted only when a new solid entry is added, so later mass changes do not reorder it.
    /// </summary>
    public List<Matter> SolidMatterByMassShowPriority = new List<Matter>();   // 按质量和显示优先级排序的固体
    /// <summary>
    /// Ascending boiling point; index 0 boils first when heating.
    /// </summary>
    public List<Matter> liquidMatterByBoil = new List<Matter>();  // 有序的抢先沸腾的液体
    /// <summary>
    /// Descending melting point; index 0 freezes first when cooling. It holds the same objects as
    /// liquidMatterByBoil.
    /// </summary>
    public List<Matter> liquidMatterByMelt = new List<Matter>();  // 有序的最先凝固的液体
    /// <summary>
    /// Descending boiling point; index 0 condenses first when cooling.
    /// </summary>
    public List<Matter> GasMatter = new List<Matter>();      // 有序的抢先冷凝的气体

    public float lockedTemperature = 20.0f;

    public float[] gasMovement = new float[4];
    public float[] gasMovement2 = new float[4];
    /// <summary>
    /// Read and reset only by ResetTime and GetAndResetTime.
    /// </summary>
    private float _lastUpdateTime;   // 用来使隔了一段时间再来刷新的时候可以集中计算整个时间段的值


    /// <summary>
    /// Set by every method that changes masses or lists; each cached getter calls CalcDirty first
    /// while it is set.
    /// </summary>
    private bool _dirty;
    private float _averageHeatTransferCoefficient;// 平均热传导率
    /// <summary>
    /// The one temperature shared by all listed matters. It is written directly by the mixing and
    /// energy code, not recomputed by CalcDirty.
    /// </summary>
    private float _temperature = 20.0f;
    private float _totalMass;
    private float _totalGasMass;
    private float _averageSpecificHeat;
    /// <summary>
    /// Lowest temperature at which heating starts a phase change; MaxTemperature when nothing can
    /// melt or boil.
    /// </summary>
    private float _minMeltingPointOrBoilingPoint;
    /// <summary>
    /// Highest temperature at which cooling starts a phase change; MinTemperature when nothing can
    /// condense or freeze.
    /// </summary>
    private float _maxMeltingPointOrBoilingPoint;
    /// <summary>
    /// Holds standard pressure until the first CalcDirty replaces it.
    /// </summary>
    private float _gasPressure = GlobalConst.StandardPressure;   // 气压

    public event Action UpdateEvent;


    /// <summary>
    /// Matters starts empty, so the first AddMatter adopts the incoming matter's temperature
    /// instead of averaging.
    /// </summary>
    public MatterGrid(int x, int y)
    {

        _x = x;
        _y = y;
        // Its type is looked up by key in MatterTypeConfig.AllMatters, and it starts at zero mass
        // and the default 20 degrees.
        ShuiZhengQi = new Matter
        {
            currentMatterState = Matter.MatterState.Gas,
            matterType = MatterTypeConfig.AllMatters["水蒸汽"],
            Mass = 0f,
            Temperature = _temperature,
        };
    }
    public void ResetTime()
    {
        // Unscaled time, so the measured window ignores Time.timeScale and pausing.
        _lastUpdateTime = Time.unscaledTime;
    }

    /// <summary>
    /// Returns the seconds since the last reset or call and restarts the window; for example, a
    /// last time of 10.0 and a current time of 10.5 give 0.5.
    /// </summary>
    public float GetAndResetTime()
    {
        var now = Time.unscaledTime;
        var d = (now - _lastUpdateTime);
        _lastUpdateTime = now;
        return d;
    }

    /// <summary>
    /// 输入的温度是错的（除非物质类型没有），需要重新计算
    /// </summary>
    private void AverageMatterTemperature(Matter m)
    {
        // A mix with no phase change is a heat-capacity-weighted average, newT = T +
        // dT*le/(le+re). For example, a grid of 10 kg with c=1 at 20 plus m of 10 kg with c=1 at
        // 40 gives dT=20, le=10, re=10, averT=1 and newT=30.
        var dT = m.Temperature - _temperature;
        var le = m.Mass * m.matterType.SpecificHeat;
        // m is not yet in Matters here, because AddMatter calls this before merging, so re covers
        // only the matter already in the grid.
        var re = TotalMass * AverageSpecificHeat;

        var averT = dT / (le + re);//平均升温
        var newT = averT * le + _temperature;

        // m is hotter, so the grid gains energy and m loses it.
        if (dT > 0f)
        {
            // When the blended temperature would pass the grid's first melting or boiling point,
            // or fall below the value m.GetMaxTempStateChange returns, the plain average would
            // skip latent heat, so the energy curves are intersected instead.
            if (newT > MinMeltingPointOrBoilingPoint || newT < m.GetMaxTempStateChange())
            {
                // 熔点或沸点发生了变化

                var fs = BuildSegment(true);
                var ts = m.BuildSegment(false);
                var result = MultiSegmentFunction.DoFunction(fs, ts);// x 是总共消耗的能量
                // The grid receives +result.x and m gives up the same amount, so energy is
                // conserved between them.
                var e1 = EnergyChange(result.x); // 产生的气体要接着算
                var m2 = m.EnergyChange(-result.x, ts);// 分隔出去的物质
                if (m2 != null)
                {
                    // If the grid itself ended inside a transition, its temperature is pinned at
                    // that point, so m2 must match it exactly.
                    if (e1)
                    {
                        if (m2.Temperature != _temperature)
                        {
                            Debug.LogError("两者都处于状态转换中,温度应该绝对相等的");
                        }
                    }
                    else
                    {
                        // Taking m2's temperature here means the AddMatter below finds equal
                        // temperatures and only merges, without averaging again.
                        _temperature = m2.Temperature;
                        SetAllMatterTemperature(m2.Temperature);
                    }
                    // After this recursive add returns, the outer AddMatter still merges m itself.
                    AddMatter(m2);
                }
                else
                {
                    // With no split, m should already be at the grid temperature; only a gap above
                    // 0.001 is logged, and m is then snapped to it.
                    if (m.Temperature - _temperature > 0.001f)
                    {
                        Debug.LogError("计算出来的温度不对" + m.Temperature + "    " + _temperature);
                    }
                    m.Temperature = _temperature;
                }
            }
            else
            {
                m.Temperature = newT;
                _temperature = newT;
                SetAllMatterTemperature(_temperature);
            }
        }

        // Mirror case: m is colder, so the grid's cooling curve meets m's heating curve and the
        // signs of result.x are swapped.
        if (dT < 0f)
        {
            if (newT < MaxMeltingPointOrBoilingPoint || newT > m.GetMinTempStateChange())
            {
                var fs = BuildSegment(false);
                var ts = m.BuildSegment(true);
                var result = MultiSegmentFunction.DoFunction(fs, ts);// x 是总共消耗的能量
                var e1 = EnergyChange(-result.x); // 产生的固液要接着算
                var m2 = m.EnergyChange(result.x, ts);// 分隔出去的物质
                if (m2 != null)
                {
                    if (e1)
                    {
                        if (m2.Temperature != _temperature)
                        {
                            Debug.LogError("计算出来的温度不对" + m.Temperature + "    " + _temperature);
                        }
                    }
                    else
                    {
                        _temperature = m2.Temperature;
                        SetAllMatterTemperature(m2.Temperature);
                    }
                    AddMatter(m2);
                }
                else
                {
                    if (m.Temperature - _temperature > 0.001f)
                    {
                        Debug.LogError("计算出来的温度不对");
                    }
                    m.Temperature = _temperature;
                }

            }
            else
            {
                m.Temperature = newT;
                _temperature = newT;
                SetAllMatterTemperature(_temperature);
            }
        }
    }

    /// <summary>
    /// Leaves _temperature, ShuiZhengQi and the cached aggregates unchanged; the next AddMatter
    /// adopts the incoming temperature because Matters is empty.
    /// </summary>
    public void ClearMatter()
    {
        Matters.Clear();
        SolidMatter.Clear();
        SolidMatterByMassShowPriority.Clear();
        liquidMatterByBoil.Clear();
        liquidMatterByMelt.Clear();
        GasMatter.Clear();
    }
    /// <summary>
    /// Returns true only when m is stored as a new entry. When an entry with the same type and
    /// state exists, m's mass is added to it and m itself is not kept.
    /// </summary>
    public bool AddMatter(Matter m)
    {
        // An empty grid takes m's temperature as its own; otherwise a different temperature is
        // blended first, which may change m and also add a split-off piece.
        if (Matters.Count == 0)
        {
            _temperature = m.Temperature;
        }
        else
        {
            if (m.Temperature != _temperature)
            {
                AverageMatterTemperature(m);
            }
        }

        // 是否是已经存在的
        var isExix = false;  // 是空白点
        for (int i = 0; i < Matters.Count; i++)
        {
            // Both type and state must match, so the solid and liquid forms of one type stay
            // separate entries.
            if (Matters[i].matterType == m.matterType &&
                Matters[i].currentMatterState == m.currentMatterState)
            {
                Matters[i].Mass += m.Mass;
                isExix = true;
                break;
            }
        }

        var changeMatter = false;
        if (!isExix)
        {
            changeMatter = true;
            Matters.Add(m);
        }

        // Phase lists change only for new entries; mass merged into an existing entry reaches them
        // through the shared reference. Sorting after each insert keeps index 0 as the next matter
        // to change.
        switch (m.currentMatterState)
        {
            case Matter.MatterState.Solid:
                if (isExix) { }
                else
                {
                    SolidMatter.Add(m);
                    SolidMatterByMassShowPriority.Add(m);
                    SortByMeltingPointMinMax(SolidMatter);
                    // Descending by ShowPriority*Mass: priority 2 with mass 5 (10) comes after
                    // priority 1 with mass 20 (20).
                    SolidMatterByMassShowPriority.Sort((a, b) => (b.matterType.ShowPriority * b.Mass).CompareTo(a.matterType.ShowPriority * a.Mass));
                }
                break;
            case Matter.MatterState.Liquid:
                if (isExix) { }
                else
                {
                    liquidMatterByBoil.Add(m);
                    liquidMatterByMelt.Add(m);
                    SortByBoilingPointMinMax(liquidMatterByBoil);
                    SortByMeltingPointMaxMin(liquidMatterByMelt);
                }
                break;
            case Matter.MatterState.Gas:
                if (isExix) { }
                else
                {
                    GasMatter.Add(m);
                    SortByBoilingPointMaxMin(GasMatter);
                }
                break;
            default:
                break;
        }

        // Totals, averages and transition bounds may all have changed.
        _dirty = true;
        return changeMatter;
    }

    /// <summary>
    /// 能量改变
    /// </summary>
    /// <returns>返回是否发生了状态切换</returns>
    public bool EnergyChange(float dEnergy)
    {
        // The temperature change is energy divided by total heat capacity; 1000 energy with c=1
        // and 10 kg gives dt=100. The AverageSpecificHeat getter runs before _totalMass is read,
        // so a dirty grid is refreshed first.
        var dt = dEnergy / (AverageSpecificHeat * _totalMass);
        var t = _temperature + dt;

        // Debug.Break only pauses the editor; the computation continues.
        if (t < GlobalConst.AbsoluteZero)
        {
            Debug.Break();
        }
        if (dt > 0f)
        {
            // For example, T=20, first transition at 100, heat capacity 10 and dEnergy 1000 give
            // t=120, so the grid stops at 100 after spending 80*10=800, and MeltOrBoiling receives
            // the remaining 200.
            if (t > MinMeltingPointOrBoilingPoint)
            {
                var t2 = MinMeltingPointOrBoilingPoint - _temperature;// 相较于原来温度的升温
                _temperature = MinMeltingPointOrBoilingPoint;
                SetAllMatterTemperature(_temperature);
                dEnergy -= t2 * (AverageSpecificHeat * _totalMass);

                var newEnergy = MeltOrBoiling(dEnergy);
                // A positive leftover means the first transitioning matter changed completely; the
                // recursion spends it on further heating or the next transition, and its result is
                // returned.
                if (newEnergy > 0f)
                {
                    return EnergyChange(newEnergy);

                }
                else
                {
                    return true;
                }
            }
            else
            {
                _temperature = t;
                SetAllMatterTemperature(_temperature);
                return false;
            }
        }
        else if (dt < 0f)
        {
            // Cooling mirror with negative values. For example, T=20, highest transition 0, heat
            // capacity 10 and dEnergy -500 give t=-30, so t2=-20 and -500-(-200) leaves -300 for
            // FreezOrLiquefaction.
            if (t < MaxMeltingPointOrBoilingPoint)
            {
                var t2 = MaxMeltingPointOrBoilingPoint - _temperature;
                _temperature = MaxMeltingPointOrBoilingPoint;
                SetAllMatterTemperature(_temperature);
                dEnergy -= t2 * (AverageSpecificHeat * _totalMass);

                var newEnergy = FreezOrLiquefaction(dEnergy);
                if (newEnergy < 0f)
                {
                    return EnergyChange(newEnergy);
                }
                else
                {
                    return true;
                }
            }
            else
            {
                _temperature = t;
                SetAllMatterTemperature(_temperature);
                return false;
            }
        }
        else
        {
            // Reached for zero energy and also for a NaN dt, since both comparisons are false for
            // NaN.
            _dirty = true;
            return false;
        }
    }

    /// <summary>
    /// Liquids are updated only through liquidMatterByBoil because liquidMatterByMelt holds the
    /// same objects; ShuiZhengQi is not touched.
    /// </summary>
    public void SetAllMatterTemperature(float temperature)
    {
        if (temperature == GlobalConst.MinTemperature)
        {
            Debug.Break();
        }
        _temperature = temperature;
        for (int i = 0; i < SolidMatter.Count; i++)
        {
            SolidMatter[i].Temperature = temperature;
        }
        for (int i = 0; i < liquidMatterByBoil.Count; i++)
        {
            liquidMatterByBoil[i].Temperature = temperature;
        }
        for (int i = 0; i < GasMatter.Count; i++)
        {
            GasMatter[i].Temperature = temperature;
        }
    }

    /// <summary>
    /// 返回剩余能量，正数表示温度太高，负数表示温度太低
    /// </summary>
    private float MeltOrBoiling(float dEnergy)
    {
        // Heating changes whichever comes first, the lowest solid melting point or the lowest
        // liquid boiling point; an empty list counts as MaxTemperature so the other side wins, and
        // a tie goes to boiling.
        if (
            (SolidMatter.Count == 0 ? GlobalConst.MaxTemperature : SolidMatter[0].matterType.MeltingPoint) <
            (liquidMatterByBoil.Count == 0 ? GlobalConst.MaxTemperature : liquidMatterByBoil[0].matterType.BoilingPoint)
            )
        {
            // Enough energy to melt the whole solid: HeatOfFusion 300 and mass 2 need 600, so
            // dEnergy 800 melts it all and returns 200.
            if (SolidMatter[0].matterType.HeatOfFusion * SolidMatter[0].Mass < dEnergy)
            {
                var newEnergy = dEnergy - SolidMatter[0].matterType.HeatOfFusion * SolidMatter[0].Mass;
                // The state is flipped before merging. The entry leaves Matters before AddMatter,
                // otherwise AddMatter would match the entry against itself and double its mass.
                SolidMatter[0].currentMatterState = Matter.MatterState.Liquid;
                var isExix = false;
                for (int i = 0; i < liquidMatterByBoil.Count; i++)
                {
                    if (SolidMatter[0].matterType == liquidMatterByBoil[i].matterType)
                    {
                        liquidMatterByBoil[i].Mass += SolidMatter[0].Mass;
                        isExix = true;
                        break;
                    }
                }
                Matters.Remove(SolidMatter[0]);
                SolidMatterByMassShowPriority.Remove(SolidMatter[0]);
                if (!isExix)
                {
                    AddMatter(SolidMatter[0]);
                }
                // Removed only after AddMatter, which for a liquid leaves SolidMatter untouched,
                // so index 0 still refers to this entry.
                SolidMatter.RemoveAt(0);
                _dirty = true;
                return newEnergy;
            }
            else
            {
                // Partial melt at constant temperature: 200 energy with HeatOfFusion 300 moves
                // about 0.667 mass to liquid, and no energy is left.
                var dMass = dEnergy / SolidMatter[0].matterType.HeatOfFusion;
                SolidMatter[0].Mass -= dMass;
                var isExix = false;
                for (int i = 0; i < liquidMatterByBoil.Count; i++)
                {
                    if (SolidMatter[0].matterType == liquidMatterByBoil[i].matterType)
                    {
                        liquidMatterByBoil[i].Mass += dMass;
                        isExix = true;
                        break;
                    }
                }
                if (!isExix)
                {
                    var matter2 = SolidMatter[0].Clone();
                    matter2.currentMatterState = Matter.MatterState.Liquid;
                    matter2.Mass = dMass;
                    AddMatter(matter2);
                }
                _dirty = true;
                return 0f;
            }
        }
        else
        {
            // Boiling mirror of the melt branch; the entry is removed from both liquid lists
            // because each holds it.
            if (liquidMatterByBoil[0].matterType.HeatOfGasification * liquidMatterByBoil[0].Mass < dEnergy)
            {
                var newEnergy = dEnergy - liquidMatterByBoil[0].matterType.HeatOfGasification * liquidMatterByBoil[0].Mass;
                liquidMatterByBoil[0].currentMatterState = Matter.MatterState.Gas;
                var isExix = false;
                for (int i = 0; i < GasMatter.Count; i++)
                {
                    if (GasMatter[i].matterType == liquidMatterByBoil[0].matterType)
                    {
                        GasMatter[i].Mass += liquidMatterByBoil[0].Mass;
                        isExix = true;
                        break;
                    }
                }
                Matters.Remove(liquidMatterByBoil[0]);
                if (!isExix)
                {
                    AddMatter(liquidMatterByBoil[0]);
                }
                liquidMatterByMelt.Remove(liquidMatterByBoil[0]);
                liquidMatterByBoil.RemoveAt(0);
                _dirty = true;
                return newEnergy;
            }
            else
            {
                // Partial boil: mass moved equals dEnergy divided by HeatOfGasification, and no
                // energy is left.
                var dMass = dEnergy / liquidMatterByBoil[0].matterType.HeatOfGasification;
                liquidMatterByBoil[0].Mass -= dMass;
                var isExix = false;
                for (int i = 0; i < GasMatter.Count; i++)
                {
                    if (GasMatter[i].matterType == liquidMatterByBoil[0].matterType)
                    {
                        GasMatter[i].Mass += dMass;
                        isExix = true;
                        break;
                    }
                }
                if (!isExix)
                {
                    var matter2 = liquidMatterByBoil[0].Clone();
                    matter2.currentMatterState = Matter.MatterState.Gas;
                    matter2.Mass = dMass;
                    AddMatter(matter2);
                }
                _dirty = true;
                return 0f;
            }
        }
    }

    /// <summary>
    /// 返回剩余能量，正数表示温度太高，负数表示温度太低
    /// </summary>
    private float FreezOrLiquefaction(float dEnergy)
    {
        // Works with the magnitude throughout and negates any leftover on return, so a negative
        // result still means too cold.
        var eae = Mathf.Abs(dEnergy);

        // Cooling changes whichever comes first, the highest gas boiling point or the highest
        // liquid melting point; an empty list counts as MinTemperature, and a tie goes to
        // freezing.
        if (
            (GasMatter.Count == 0 ? GlobalConst.MinTemperature : GasMatter[0].matterType.BoilingPoint) >
            (liquidMatterByMelt.Count == 0 ? GlobalConst.MinTemperature : liquidMatterByMelt[0].matterType.MeltingPoint)
            )
        {
            // Enough released energy to condense the whole gas; the same self-match rule applies,
            // so the entry leaves Matters before AddMatter.
            if (GasMatter[0].matterType.HeatOfGasification * GasMatter[0].Mass < eae)
            {
                var newEnergy = eae - GasMatter[0].matterType.HeatOfGasification * GasMatter[0].Mass;
                GasMatter[0].currentMatterState = Matter.MatterState.Liquid;
                var isExix = false;
                for (int i = 0; i < liquidMatterByBoil.Count; i++)
                {
                    if (GasMatter[0].matterType == liquidMatterByBoil[i].matterType)
                    {
                        liquidMatterByBoil[i].Mass += GasMatter[0].Mass;
                        isExix = true;
                        break;
                    }
                }
                Matters.Remove(GasMatter[0]);
                if (!isExix)
                {
                    AddMatter(GasMatter[0]);
                }
                GasMatter.RemoveAt(0);
                _dirty = true;
                return -newEnergy;
            }
            else
            {
                // Partial condensation: the mass moved equals the energy magnitude divided by
                // HeatOfGasification.
                var dMass = eae / GasMatter[0].matterType.HeatOfGasification;
                GasMatter[0].Mass -= dMass;
                var isExix = false;
                for (int i = 0; i < liquidMatterByBoil.Count; i++)
                {
                    if (GasMatter[0].matterType == liquidMatterByBoil[i].matterType)
                    {
                        liquidMatterByBoil[i].Mass += dMass;
                        isExix = true;
                        break;
                    }
                }
                if (!isExix)
                {
                    var matter2 = GasMatter[0].Clone();
                    matter2.currentMatterState = Matter.MatterState.Liquid;
                    matter2.Mass = dMass;
                    AddMatter(matter2);
                }
                _dirty = true;
                return 0f;
            }
        }
        else
        {
            // Debug.Break only pauses the editor; execution continues.
            if (liquidMatterByMelt.Count == 0) Debug.Break();
            // Freezing the whole liquid removes it from both liquid lists, since each holds it.
            if (liquidMatterByMelt[0].matterType.HeatOfFusion * liquidMatterByMelt[0].Mass < eae)
            {
                var newEnergy = eae - liquidMatterByMelt[0].matterType.HeatOfFusion * liquidMatterByMelt[0].Mass;
                liquidMatterByMelt[0].currentMatterState = Matter.MatterState.Solid;
                var isExix = false;
                for (int i = 0; i < SolidMatter.Count; i++)
                {
                    if (SolidMatter[i].matterType == liquidMatterByMelt[0].matterType)
                    {
                        SolidMatter[i].Mass += liquidMatterByMelt[0].Mass;
                        isExix = true;
                        break;
                    }
                }
                Matters.Remove(liquidMatterByMelt[0]);
                if (!isExix)
                {
                    AddMatter(liquidMatterByMelt[0]);
                }

                liquidMatterByBoil.Remove(liquidMatterByMelt[0]);
                liquidMatterByMelt.RemoveAt(0);
                _dirty = true;
                return -newEnergy;
            }
            else
            {
                // Partial freeze: the mass moved equals the energy magnitude divided by
                // HeatOfFusion, and no energy is left.
                var dMass = eae / liquidMatterByMelt[0].matterType.HeatOfFusion;
                liquidMatterByMelt[0].Mass -= dMass;
                var isExix = false;
                for (int i = 0; i < SolidMatter.Count; i++)
                {
                    if (SolidMatter[i].matterType == liquidMatterByMelt[0].matterType)
                    {
                        SolidMatter[i].Mass += dMass;
                        isExix = true;
                        break;
                    }
                }
                if (!isExix)
                {
                    var matter2 = liquidMatterByMelt[0].Clone();
                    matter2.currentMatterState = Matter.MatterState.Solid;
                    matter2.Mass = dMass;
                    AddMatter(matter2);
                }
                _dirty = true;
                return 0f;
            }
        }
    }

    /// <summary>
    /// Comparers are stored once as static delegates and shared by the four sort helpers. List.Sort
    /// is unstable, so entries with equal points may swap order.
    /// </summary>
    private readonly static Comparison<Matter> SortByMeltingPointMinMaxF = (a, b) => a.matterType.MeltingPoint.CompareTo(b.matterType.MeltingPoint);
    private readonly static Comparison<Matter> SortByMeltingPointMaxMinF = (a, b) => b.matterType.MeltingPoint.CompareTo(a.matterType.MeltingPoint);
    private readonly static Comparison<Matter> SortByBoilingPointMinMaxF = (a, b) => a.matterType.BoilingPoint.CompareTo(b.matterType.BoilingPoint);
    private readonly static Comparison<Matter> SortByBoilingPointMaxMinF = (a, b) => b.matterType.BoilingPoint.CompareTo(a.matterType.BoilingPoint);

    /// <summary>
    /// 熔点从低到高排
    /// </summary>
    private static void SortByMeltingPointMinMax(List<Matter> solidMatter)
    {
        solidMatter.Sort(SortByMeltingPointMinMaxF);
    }
    /// <summary>
    /// 熔点从高到低排
    /// </summary>
    private static void SortByMeltingPointMaxMin(List<Matter> solidMatter)
    {
        solidMatter.Sort(SortByMeltingPointMaxMinF);
    }
    /// <summary>
    /// 沸点从低到高排
    /// </summary>
    private static void SortByBoilingPointMinMax(List<Matter> solidMatter)
    {
        solidMatter.Sort(SortByBoilingPointMinMaxF);
    }
    /// <summary>
    /// 沸点从高到低排
    /// </summary>
    private static void SortByBoilingPointMaxMin(List<Matter> solidMatter)
    {
        solidMatter.Sort(SortByBoilingPointMaxMinF);
    }

    /// <summary>
    /// One pass gives mass-weighted averages, for example 2 kg with c=4 and 3 kg with c=1 give
    /// cpt=11 and an average of 11/5=2.2. The sorted lists mean index 0 alone sets each transition
    /// bound.
    /// </summary>
    public void CalcDirty()
    {
        _totalMass = 0f;
        var caht = 0f;
        var cpt = 0f;
        for (int i = 0; i < Matters.Count; i++)
        {
            var m = Matters[i];
            caht += m.matterType.HeatTransferCoefficient * m.Mass;
            cpt += m.matterType.SpecificHeat * m.Mass;
            _totalMass += m.Mass;
        }


        // Gas mass comes from GasMatter only; ShuiZhengQi is not counted.
        _totalGasMass = 0f;
        for (int i = 0; i < GasMatter.Count; i++)
        {
            _totalGasMass += GasMatter[i].Mass;
        }

        _averageHeatTransferCoefficient = caht / _totalMass;
        _averageSpecificHeat = cpt / _totalMass;
        _minMeltingPointOrBoilingPoint = Mathf.Min(
            (SolidMatter.Count == 0 ? GlobalConst.MaxTemperature : SolidMatter[0].matterType.MeltingPoint),
            (liquidMatterByBoil.Count == 0 ? GlobalConst.MaxTemperature : liquidMatterByBoil[0].matterType.BoilingPoint)
            );
        _maxMeltingPointOrBoilingPoint = Mathf.Max(
                    (liquidMatterByMelt.Count == 0 ? GlobalConst.MinTemperature : liquidMatterByMelt[0].matterType.MeltingPoint),
                    (GasMatter.Count == 0 ? GlobalConst.MinTemperature : GasMatter[0].matterType.BoilingPoint)
                    );
        // Computed last from _temperature and solid volume; nothing called here reads a lazy
        // getter, so _dirty can be cleared only at the end.
        _gasPressure = GetGasPressure();

        _dirty = false;
    }

    public void Update(float dtime)
    { }
    public void BroadCastUpdateEvent()
    {
        // An event with no subscribers is null, hence the check.
        if (UpdateEvent != null)
        {
            UpdateEvent.Invoke();
        }
    }

    /// <summary>
    /// Each cached getter below refreshes through CalcDirty first, so reading any one of them
    /// updates them all.
    /// </summary>
    public float AverageHeatTransferCoefficient
    {
        get
        {
            if (_dirty)
            {
                CalcDirty();
            }
            return _averageHeatTransferCoefficient;
        }
    }

    /// <summary>
    /// _temperature is not recomputed by CalcDirty; the refresh only keeps the other cached values
    /// consistent with it.
    /// </summary>
    public float Temperature
    {
        get
        {
            if (_dirty)
            {
                CalcDirty();
            }
            if (_temperature == GlobalConst.MinTemperature) Debug.Break();
            return _temperature;
        }
    }
    public float AverageSpecificHeat
    {
        get
        {
            if (_dirty)
            {
                CalcDirty();
            }
            return _averageSpecificHeat;
        }
    }

    public float TotalMass
    {
        get
        {
            if (_dirty)
            {
                CalcDirty();
            }
            return _totalMass;
        }
    }
    public float TotalGasMass
    {
        get
        {
            if (_dirty)
            {
                CalcDirty();
            }
            return _totalGasMass;
        }
    }
    public float GasPressure
    {
        get
        {
            if (_dirty)
            {
                CalcDirty();
            }
            return _gasPressure;
        }
    }

    public float MinMeltingPointOrBoilingPoint
    {
        get
        {
            if (_dirty)
            {
                CalcDirty();
            }
            return _minMeltingPointOrBoilingPoint;
        }
    }

    public float MaxMeltingPointOrBoilingPoint
    {
        get
        {
            if (_dirty)
            {
                CalcDirty();
            }
            return _maxMeltingPointOrBoilingPoint;
        }
    }

    /// <summary>
    /// dir表示加过去还是吸过来
    /// </summary>
    public List<Matter> RemoveGasMatter(float percent, int dir, ref List<Matter> outvalues)
    {
        // ad is the grid's average gas density, taken once before the loop and compared against
        // each gas's density at the grid temperature and pressure.
        var averageP = GetGasPressure();
        var ad = (TotalGasMass / GetGasVolume());

        for (int i = 0; i < GasMatter.Count; i++)
        {
            var dense = GlobalConst.GetGasDensity(GasMatter[i].matterType.AtomicWeight, Temperature, averageP);
            var dense2 = (dense / ad) - 1f;//正数表示气压更大
            // Differences within 20% of the average are zeroed, so such a gas moves exactly
            // mass*percent; with 5 mass and percent 0.1 that is 0.5.
            if (Mathf.Abs(dense2) < 0.2f)
            {
                dense2 = 0f;//一般就给不移动了
            }
            // Capped above at 1. dir flips the bias: with dir 1 a denser gas moves less, with dir
            // -1 it moves more, scaled by BrownianMovementByDensity.
            if (dense2 > 1f)
            {
                dense2 = 1f;
            }
            var dMass = GasMatter[i].Mass * percent * (1f - dense2 * dir * GlobalConst.BrownianMovementByDensity);
            if (float.IsNaN(dMass))
            {
                Debug.LogError("Mass isNan");
            }
            // Amounts at or below 0.0001 stay. Each removed piece becomes a new Matter with the
            // grid temperature and the gas's type and state, and entries are never dropped from
            // the lists here.
            if (dMass > 0.0001f)
            {
                var m = Matter.Creat();
                m.Mass = dMass;
                GasMatter[i].Mass -= dMass;
                m.Temperature = Temperature;
                m.matterType = GasMatter[i].matterType;
                m.currentMatterState = GasMatter[i].currentMatterState;
                outvalues.Add(m);
            }
        }
        _dirty = true;
        return outvalues;
    }

    /// <summary>
    /// 返回没被吸进的部分
    /// </summary>
    public float RemoveGasMatter(string name, float mass)
    {
        // Finds the first gas whose type Name matches. For example, holding 3 and asking for 5
        // removes the entry from Matters and GasMatter and returns 2; with no match, mass comes
        // back unchanged and _dirty is not set.
        for (int i = 0; i < GasMatter.Count; i++)
        {
            if (GasMatter[i].matterType.Name == name)
            {
                if (GasMatter[i].Mass > mass)
                {
                    GasMatter[i].Mass = GasMatter[i].Mass - mass;
                    _dirty = true;
                    return 0f;
                }
                else
                {
                    mass -= GasMatter[i].Mass;
                    GasMatter[i].Mass = 0;
                    Matters.Remove(GasMatter[i]);
                    GasMatter.RemoveAt(i);
                    _dirty = true;
                    return mass;
                }
            }
        }
        return mass;
    }

    /// <summary>
    /// true表示基于加物质的情况的曲线,false表示基于减物质的情况曲线
    /// </summary>
    public List<MultiSegmentFunction.Segment> BuildSegment(bool add)
    {
        // The heating curve plots temperature (y) against cumulative absorbed energy (x). Each
        // solid adds a plateau at its melting point and one at its boiling point, while each
        // liquid adds only its boiling point.
        if (add)
        {
            var changeEnegy = new List<StateChangeEnergy>();
            for (int i = 0; i < SolidMatter.Count; i++)
            {
                var se = new StateChangeEnergy
                {
                    Temperature = SolidMatter[i].matterType.MeltingPoint,
                    Energy = SolidMatter[i].matterType.HeatOfFusion * SolidMatter[i].Mass
                };
                changeEnegy.Add(se);
                se = new StateChangeEnergy
                {
                    Temperature = SolidMatter[i].matterType.BoilingPoint,
                    Energy = SolidMatter[i].matterType.HeatOfGasification * SolidMatter[i].Mass
                };
                changeEnegy.Add(se);
            }
            for (int i = 0; i < liquidMatterByBoil.Count; i++)
            {
                var se = new StateChangeEnergy
                {
                    Temperature = liquidMatterByBoil[i].matterType.BoilingPoint,
                    Energy = liquidMatterByBoil[i].matterType.HeatOfGasification * liquidMatterByBoil[i].Mass
                };
                changeEnegy.Add(se);
                // 因为沸点比融点高，所以不用重复计入
            }
            // The scaled difference is cast to int, so points closer than 0.0001 compare as equal.
            changeEnegy.Sort((a, b) => (int)((a.Temperature - b.Temperature) * 10000f));


            // Example: T=20, one liquid boiling at 100 with latent energy 500, heat capacity 10
            // gives a ramp (0,20)-(800,100), a plateau (800,100)-(1300,100), then a ramp up to
            // MaxTemperature.
            var segment = new List<MultiSegmentFunction.Segment>();
            var totalX = 0f;
            if (changeEnegy.Count == 0)
            {
                var segment1 = new MultiSegmentFunction.Segment
                {
                    StartPoint = new Vector2(totalX, _temperature),
                    EndPoint = new Vector2(totalX + (GlobalConst.MaxTemperature - _temperature) * TotalMass * AverageSpecificHeat, GlobalConst.MaxTemperature)
                };
                segment.Add(segment1);
            }
            else
            {
                // Already at the first transition, so the curve opens with its plateau at x=0 and
                // the loop starts at 1.
                if (Temperature == changeEnegy[0].Temperature)
                {
                    var segment1 = new MultiSegmentFunction.Segment
                    {
                        StartPoint = new Vector2(0, Temperature),
                        EndPoint = new Vector2(changeEnegy[0].Energy, Temperature)
                    };
                    segment.Add(segment1);
                    totalX += changeEnegy[0].Energy;
                }
                for (int i = Temperature == changeEnegy[0].Temperature ? 1 : 0; i < changeEnegy.Count; i++)
                {
                    // A ramp costs its temperature rise times the grid's whole heat capacity,
                    // whatever phases exist at that point.
                    var deta = (changeEnegy[i].Temperature - (i == 0 ? Temperature : changeEnegy[i - 1].Temperature)) * TotalMass * AverageSpecificHeat;
                    var segment1 = new MultiSegmentFunction.Segment
                    {
                        StartPoint = new Vector2(totalX, i == 0 ? Temperature : changeEnegy[i - 1].Temperature),
                        EndPoint = new Vector2(totalX + deta, changeEnegy[i].Temperature)
                    };
                    totalX += deta;
                    segment.Add(segment1);
                    var segment2 = new MultiSegmentFunction.Segment
                    {
                        StartPoint = new Vector2(totalX, changeEnegy[i].Temperature),
                        EndPoint = new Vector2(totalX + changeEnegy[i].Energy, changeEnegy[i].Temperature)
                    };
                    totalX += changeEnegy[i].Energy;
                    segment.Add(segment2);
                }

                var segment3 = new MultiSegmentFunction.Segment
                {
                    StartPoint = new Vector2(totalX, changeEnegy[changeEnegy.Count - 1].Temperature),
                    EndPoint = new Vector2(totalX + (GlobalConst.MaxTemperature - changeEnegy[changeEnegy.Count - 1].Temperature) * TotalMass * AverageSpecificHeat, GlobalConst.MaxTemperature)
                };
                segment.Add(segment3);
            }
            return segment;
        }
        else
        {
            // The cooling curve plots temperature falling against released energy. Each gas adds
            // its boiling then its melting plateau, each liquid adds its melting plateau, and the
            // curve ends at MinTemperature.
            var changeEnegy = new List<StateChangeEnergy>();
            for (int i = 0; i < GasMatter.Count; i++)
            {
                var se = new StateChangeEnergy
                {
                    Temperature = GasMatter[i].matterType.BoilingPoint,
                    Energy = GasMatter[i].matterType.HeatOfGasification * GasMatter[i].Mass
                };
                changeEnegy.Add(se);
                se = new StateChangeEnergy
                {
                    Temperature = GasMatter[i].matterType.MeltingPoint,
                    Energy = GasMatter[i].matterType.HeatOfFusion * GasMatter[i].Mass
                };
                changeEnegy.Add(se);
            }
            for (int i = 0; i < liquidMatterByBoil.Count; i++)
            {
                var se = new StateChangeEnergy
                {
                    Temperature = liquidMatterByBoil[i].matterType.MeltingPoint,
                    Energy = liquidMatterByBoil[i].matterType.HeatOfFusion * liquidMatterByBoil[i].Mass
                };
                changeEnegy.Add(se);
                // 因为沸点比融点高，所以不用重复计入
            }
            changeEnegy.Sort((a, b) => (int)((b.Temperature - a.Temperature) * 10000f));

            var segment = new List<MultiSegmentFunction.Segment>();
            var totalX = 0f;
            if (changeEnegy.Count == 0)
            {
                var segment1 = new MultiSegmentFunction.Segment
                {
                    StartPoint = new Vector2(totalX, _temperature),
                    EndPoint = new Vector2(totalX + (_temperature - GlobalConst.MinTemperature) * TotalMass * AverageSpecificHeat, GlobalConst.MinTemperature)
                };
                segment.Add(segment1);
            }
            else
            {

                if (Temperature == changeEnegy[0].Temperature)
                {
                    var segment1 = new MultiSegmentFunction.Segment
                    {
                        StartPoint = new Vector2(0, Temperature),
                        EndPoint = new Vector2(changeEnegy[0].Energy, Temperature)
                    };
                    segment.Add(segment1);
                    totalX += changeEnegy[0].Energy;
                }
                for (int i = Temperature == changeEnegy[0].Temperature ? 1 : 0; i < changeEnegy.Count; i++)
                {
                    // Mirror of the heating ramp: the temperature drop times the whole heat
                    // capacity.
                    var deta = ((i == 0 ? Temperature : changeEnegy[i - 1].Temperature) - changeEnegy[i].Temperature) * TotalMass * AverageSpecificHeat;
                    var segment1 = new MultiSegmentFunction.Segment
                    {
                        StartPoint = new Vector2(totalX, i == 0 ? Temperature : changeEnegy[i - 1].Temperature),
                        EndPoint = new Vector2(totalX + deta, changeEnegy[i].Temperature)
                    };
                    totalX += deta;
                    segment.Add(segment1);
                    var segment2 = new MultiSegmentFunction.Segment
                    {
                        StartPoint = new Vector2(totalX, changeEnegy[i].Temperature),
                        EndPoint = new Vector2(totalX + changeEnegy[i].Energy, changeEnegy[i].Temperature)
                    };
                    totalX += changeEnegy[i].Energy;
                    segment.Add(segment2);
                }

                var segment3 = new MultiSegmentFunction.Segment
                {
                    StartPoint = new Vector2(totalX, changeEnegy[changeEnegy.Count - 1].Temperature),
                    EndPoint = new Vector2(totalX + (changeEnegy[changeEnegy.Count - 1].Temperature - GlobalConst.MinTemperature) * TotalMass * AverageSpecificHeat, GlobalConst.MinTemperature)
                };
                segment.Add(segment3);
            }
            return segment;
        }

    }

    /// <summary>
    /// Sums each matter's own GetTotalEnergy over Matters, so ShuiZhengQi is not included.
    /// </summary>
    public float GetTotalEnergy()
    {
        float energy = 0f;
        for (int i = 0; i < Matters.Count; i++)
        {
            energy += Matters[i].GetTotalEnergy();
        }
        return energy;
    }

    /// <summary>
    /// 固体物质的体积占比
    /// </summary>
    public float GetSolidVolume()
    {
        float volume = 0f;
        for (int i = 0; i < SolidMatter.Count; i++)
        {
            volume += SolidMatter[i].GetVolume();
        }
        return volume;
    }

    /// <summary>
    /// 总体积
    /// </summary>
    public float GetTotalVolume()
    {
        float volume = 0f;
        for (int i = 0; i < Matters.Count; i++)
        {
            volume += Matters[i].GetVolume();
        }
        return volume;
    }

    public float GetGasVolume()
    {
        // Treats the cell as one unit of volume minus its solids: solids of 0.3 leave 0.7, and
        // solids of 1.2 clamp to 0.
        var v = 1f - GetSolidVolume();
        if (v <= 0f) return 0f;
        else return v;
    }
    /// <summary>
    /// 获取气压
    /// </summary>
    public float GetGasPressure()
    {
        // With no room for gas the pressure is 0. Otherwise it sums each gas's partial pressure at
        // the grid temperature.
        var gasVolume = GetGasVolume();
        if (gasVolume <= 0)
            return 0f;

        float gasPressure = 0f;
        for (int i = 0; i < GasMatter.Count; i++)
        {
            // Reads the _temperature field because the Temperature getter would call CalcDirty
            // again while _dirty is still set, since CalcDirty calls this method.
            gasPressure += GasMatter[i].GetGasPressure(gasVolume, _temperature);
        }
        gasPressure += ShuiZhengQi.GetGasPressure(gasVolume, _temperature); //加上这个防止迭代
        if (float.IsNaN(gasPressure))
        {
            Debug.LogError("gasPressure is non");
        }
        return gasPressure;
    }

    /// <summary>
    /// Adds every state of the named type, for example 2 solid plus 1 liquid gives 3.
    /// </summary>
    public float GetMatterTypeMass(string typename)
    {
        float mass = 0f;
        for (int i = 0; i < Matters.Count; i++)
        {
            if (Matters[i].matterType.Name == typename)
            {
                mass += Matters[i].Mass;
            }
        }
        return mass;
    }

    /// <summary>
    /// One transition point in BuildSegment: its temperature and the latent energy absorbed or
    /// released there.
    /// </summary>
    private struct StateChangeEnergy
    {
        public float Temperature;
        public float Energy;
    }
}
