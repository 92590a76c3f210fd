/*
 * A static table of material properties keyed by Chinese material name, filled once in the static
 * constructor. Scene looks materials up by these keys when it loads maps, adds stone or test coal
 * and reads oxygen mass. MatterNames holds a snapshot of the keys, taken after every entry is
 * added.
 */
using System.Collections.Generic;
using UnityEngine;

public class MatterTypeConfig
{
	/// <summary>
	/// Keys must equal MatterType.Name, because Scene saves Name and reloads by key; a name that is
	/// not a key throws on lookup.
	/// </summary>
	public static Dictionary<string,MatterType> AllMatters;

	/// <summary>
	/// Built after all entries exist; its order is the dictionary's enumeration order, which
	/// Dictionary does not guarantee.
	/// </summary>
	public static string[] MatterNames;
	static MatterTypeConfig()
	{
		AllMatters = new Dictionary<string,MatterType>();
		// Add throws on a duplicate key, so each name can appear only once.
		AllMatters.Add("水",new MatterType(){AtomicWeight=18,
			BoilingPoint=100,
			DensityWhenLiquid=1000,
			DensityWhenSolid=900,
			MeltingPoint=0,
			HeatOfFusion=334,
			HeatOfGasification=2260,
			HeatTransferCoefficient=0.6f,
			Name="水",
			SpecificHeat=4.2f,
			SurfaceTensionOfLiquid=7.2f,
			SolidSpriter = "Texture/slime_mold"});

		// This vapour entry shares water's constants but has boiling and melting points far below
		// zero.
		AllMatters.Add("水蒸汽",new MatterType(){AtomicWeight=18,
			BoilingPoint=-200,
			DensityWhenLiquid=1000,
			DensityWhenSolid=900,
			MeltingPoint=-210,
			HeatOfFusion=334,
			HeatOfGasification=2260,
			HeatTransferCoefficient=0.6f,
			Name="水蒸汽",
			SpecificHeat=4.2f,
			SurfaceTensionOfLiquid=7.2f,
			SolidSpriter = "Texture/slime_mold"});

		// Coal and stone have the same values except the transfer coefficient, 10.6 against 5.6,
		// so stone conducts heat more slowly.
		AllMatters.Add("煤",new MatterType(){AtomicWeight=12,
			BoilingPoint=4827,
			DensityWhenLiquid=1800,
			DensityWhenSolid=1800,
			MeltingPoint=3500,
			HeatOfFusion=334,
			HeatOfGasification=2260,
			HeatTransferCoefficient=10.6f,
			Name="煤",
			SpecificHeat=0.71f,
			SurfaceTensionOfLiquid=7.2f,
			SolidSpriter = "Texture/carbon"});

		AllMatters.Add("石头",new MatterType(){AtomicWeight=12,
			BoilingPoint=4827,
			DensityWhenLiquid=1800,
			DensityWhenSolid=1800,
			MeltingPoint=3500,
			HeatOfFusion=334,
			HeatOfGasification=2260,
			HeatTransferCoefficient=5.6f,
			Name="石头",
			SpecificHeat=0.71f,
			SurfaceTensionOfLiquid=7.2f,
			SolidSpriter = "Texture/carbon"});
	    // The gas entries set no SolidSpriter, so it keeps the MatterType default;
	    // MatterGridBehaviour loads this path for any matter it shows as a solid.
	    AllMatters.Add("氮气",new MatterType()
	                              {AtomicWeight=28,
			BoilingPoint=-195.8f,
			DensityWhenLiquid=729,
			DensityWhenSolid=729,
			MeltingPoint=-209.8f,
			HeatOfFusion=25.7f,
			HeatOfGasification=202.76f,
			HeatTransferCoefficient=10.6f,
			Name="氮气",
			SpecificHeat=1.401f,
			SurfaceTensionOfLiquid=7.2f
		});
		AllMatters.Add("氧气",new MatterType(){AtomicWeight=32,
			BoilingPoint=-183,
			DensityWhenLiquid=1141,
			DensityWhenSolid=1141,
			MeltingPoint=-218.4f,
			HeatOfFusion=13.75f,
			HeatOfGasification=213.125f,
			HeatTransferCoefficient=0.6f,
			Name="氧气",
			SpecificHeat=0.71f,
			SurfaceTensionOfLiquid=7.2f});

		AllMatters.Add("二氧化碳",new MatterType(){AtomicWeight=44,
			BoilingPoint=-56.55f,
			DensityWhenLiquid=1177,
			DensityWhenSolid=1177,
			MeltingPoint=-78.45f,
			HeatOfFusion=13.75f,
			HeatOfGasification=213.125f,
			HeatTransferCoefficient=0.6f,
			Name="二氧化碳",
			SpecificHeat=0.71f,
			SurfaceTensionOfLiquid=7.2f});

		AllMatters.Add("一氧化碳",new MatterType(){AtomicWeight=28,
			BoilingPoint=-56.55f,
			DensityWhenLiquid=1177,
			DensityWhenSolid=1177,
			MeltingPoint=-78.45f,
			HeatOfFusion=13.75f,
			HeatOfGasification=213.125f,
			HeatTransferCoefficient=0.6f,
			Name="一氧化碳",
			SpecificHeat=0.71f,
			SurfaceTensionOfLiquid=7.2f});


		List<string> names = new List<string>();
		foreach(string key in AllMatters.Keys)
		{
			names.Add(key);
		}

		MatterNames = names.ToArray();

	}

}
