/*
 * Physical constants and ideal-gas conversions, all scaled from hydrogen's density at 0 °C and
 * StandardPressure (101.325).
 */
using System;

//常数行列
public static class GlobalConst
{
    public const float AbsoluteZero = -273.15f;

    //高， 越高越好
    public const float MaxTemperature = 10000000f;

    //低
    public const float MinTemperature = -300f;

    //布朗运动系数 反比于相对质量
    public const float BrownianMovement = 0.2f;

    public const float BrownianMovementTemperature = 0.002f;

    public const float BrownianMovementByDensity = 0.001f;

    public static float GetPressure(float mass, float AtomicWeight, float Temperature, float Volume)
    {
        // Inverse of GetMassByGasPressure: the hydrogen-density mass, with AtomicWeight 2 at 0 °C
        // in Volume 1, gives exactly StandardPressure.
        return mass / PressureHydrogenium * (2f / AtomicWeight) * ((Temperature - AbsoluteZero) / 273.15f) / Volume * StandardPressure;
    }

    //Pressure != 标准大气压 则需要修正参数
    public static float GetGasDensity(float AtomicWeight, float Temperature, float Pressure)
    {
        return PressureHydrogenium * (AtomicWeight / 2) * (Pressure / StandardPressure) * 273.15f / (Temperature - AbsoluteZero);
    }


    //通过当前气压, 原子量，温度, 体积 获得质量
    public static float GetMassByGasPressure(float gasPressure, float AtomicWeight, float Temperature, float Volume)
    {
        return gasPressure / StandardPressure * (PressureHydrogenium * AtomicWeight / (2)) * (273.15f) / (Temperature - AbsoluteZero) * Volume;
    }

    public static float GetAbsoluteShidu(float Temperature)
    {
        // A Magnus-form vapour pressure, scaled by 0.1, converted to a mass in Volume 1 for
        // AtomicWeight 18. Example: at 0 °C the pressure is 0.6112, giving a mass of about 0.0049.
        var vaporPressure = 6.112f * (float)Math.Pow(Math.E, 17.67f * Temperature / (Temperature + 243.5f)) * 0.1f;
        return GlobalConst.GetMassByGasPressure(vaporPressure, 18, Temperature, 1);
    }


    //标准大气压
    public const float StandardPressure = 101.325f;

    //标准状况下氢气密度
    public const float PressureHydrogenium = 0.0899f;
}
