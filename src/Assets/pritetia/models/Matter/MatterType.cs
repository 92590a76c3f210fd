/// <summary>
/// Shared by reference between a Matter and its clones; mixed states rely on exact equality with
/// MeltingPoint and BoilingPoint.
/// </summary>
public class MatterType
{
    //比热容
    public float SpecificHeat;
    //熔点
    public float MeltingPoint;
    //沸点
    public float BoilingPoint;
    //每L质量 , 固体密度 kg/L
    public float DensityWhenSolid;
    //每L质量 , 液体密度 kg/L
    public float DensityWhenLiquid;
    //热传导系数
    public float HeatTransferCoefficient;
    //原子量
    public float AtomicWeight;
    //汽化热
    public float HeatOfGasification;
    //融合热
    public float HeatOfFusion;
    //液体表面张力
    public float SurfaceTensionOfLiquid;
    
    public string Name;
    public string SolidSpriter;
    public string LiquidSpriter;

    public float ShowPriority = 1f;
}
