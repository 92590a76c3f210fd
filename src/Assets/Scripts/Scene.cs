/*
 * Holds the 2D array of MatterGrid cells and runs the simulation. The map loads from and saves to
 * XML. A coroutine started by StartUpdate steps the cells in an interleaved pattern: it updates
 * each cell, exchanges heat and gas with its four neighbours, reapplies any locked temperature or
 * air, then broadcasts the cell's update event. Heat moves in up to ten substeps, and gas moves by
 * amounts shaped by volume, pressure, height and temperature. Editing helpers fill a cell with
 * stone or strip its solids, and GetDataMyType maps cell values into 0..1 for display.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
public class Scene
{
	MatterGrid[,] grids;
	/// <summary>
	/// Phase of the interleaving: each pass steps only cells where i + j*width + k is divisible by
	/// maxk, so with maxk 2 each cell is stepped every other pass.
	/// </summary>
	int k=0;
	int maxk=2;
	public Scene()
	{

	}

	public static Scene InitFrom( Stream str)
	{
		Scene re = new Scene();
		XmlDocument doc = new XmlDocument();
		// With no resolver, the loader does not fetch external DTDs or entities.
		doc.XmlResolver = null;
		doc.Load(str);
		XmlNode map = doc.SelectSingleNode("Map");
		
		int width = int.Parse(map.Attributes["Width"].Value);
		int height = int.Parse(map.Attributes["Height"].Value);
		re.grids=new MatterGrid[width,height];

		
		// Every cell is created first, so OneGrid entries only describe cells that differ; cells
		// missing from the XML stay empty.
		for(int i=0;i<re.grids.GetLength(0);i++)
		{
			for(int j=0;j<re.grids.GetLength(1);j++)
			{
				re.grids[i,j] = new MatterGrid(i,j);
			}
		}
		
		XmlNodeList xmlGrids = doc.SelectNodes("Map/OneGrid");
		foreach(XmlNode node in xmlGrids)
		{
			// x and y must lie within Width by Height, or the array index throws.
			int x=int.Parse(node.Attributes["x"].Value);
			int y=int.Parse(node.Attributes["y"].Value);
			// Optional flags default to false when their attribute is missing.
			bool lockTemperature = node.Attributes["LockTemperature"] == null? false : bool.Parse(node.Attributes["LockTemperature"].Value);
			bool cannotDig = node.Attributes["CannotDig"] == null? false : bool.Parse(node.Attributes["CannotDig"].Value);
			bool lockAir = node.Attributes["LockAir"] == null? false : bool.Parse(node.Attributes["LockAir"].Value);
			
			MatterGrid tg = re.grids[x,y];
			// Parsed with the invariant culture to match how SaveToStream writes it.
			float temperature = float.Parse(node.Attributes["Temperature"].Value, System.Globalization.CultureInfo.InvariantCulture);
			tg.SetAllMatterTemperature(temperature);
			tg.CannotDig = cannotDig;
			tg.LockTemperature = lockTemperature;
			tg.LockAir = lockAir;
			// The loaded temperature becomes the lock value that UpdateCor reapplies after every
			// step.
			if(tg.LockTemperature)
			{
				tg.lockedTemperature = temperature;
			}
			XmlNodeList matters = node.SelectNodes("Matter");
			foreach(XmlNode mm in matters)
			{
				string name = mm.Attributes["Name"].Value;
				float mass = float.Parse(mm.Attributes["Mass"].Value, System.Globalization.CultureInfo.InvariantCulture);
				string currentMatterState = mm.Attributes["MatterState"].Value;
				
				Matter addMatter = new Matter();
				// Name must be a MatterTypeConfig key; an unknown name throws
				// KeyNotFoundException.
				addMatter.matterType = MatterTypeConfig.AllMatters[name];
				addMatter.Mass = mass;
				addMatter.currentMatterState = Matter.ConvertStateFromString(currentMatterState);
				
				// Matter takes the cell temperature set above, since the file stores temperature
				// per cell, not per matter.
				addMatter.Temperature = tg.Temperature;
				tg.AddMatter(addMatter);
			}
			// Runs after all matters are added, so the snapshot holds clones of this cell's loaded
			// gas for UpdateCor to restore each step.
			if(lockAir)
			{
				tg.LockedAir = new List<Matter>();
				for(int i=0;i<tg.GasMatter.Count;i++)
				{
					tg.LockedAir.Add(tg.GasMatter[i].Clone());
				}
			}
		}
		
		return re;
	}

	/// <summary>
	/// 存储
	/// </summary>
	public void SaveToStream(Stream str)
	{


		XmlWriterSettings settings = new XmlWriterSettings();
		settings.Indent=true;
		settings.ConformanceLevel=ConformanceLevel.Auto;
		settings.IndentChars="\t";
		settings.OmitXmlDeclaration=true;
		XmlWriter writer = XmlWriter.Create(str,settings);
		
		// Writes every cell, empty or not, in the layout InitFrom reads: a temperature,
		// coordinates, the three flags, and each matter's name, mass and state. Per-matter
		// temperatures are not written.
		writer.WriteStartElement("Map");
		writer.WriteAttributeString("Width",grids.GetLength(0).ToString());
		writer.WriteAttributeString("Height",grids.GetLength(1).ToString());
		for(int i=0;i<grids.GetLength(0);i++)
		{
			for(int j=0;j<grids.GetLength(1);j++)
			{
				writer.WriteStartElement("OneGrid");
				writer.WriteAttributeString("Temperature",grids[i,j].Temperature.ToString(System.Globalization.CultureInfo.InvariantCulture));
				writer.WriteAttributeString("x",i.ToString());
				writer.WriteAttributeString("y",j.ToString());
				// bool.ToString gives True or False, which bool.Parse reads back on load.
				writer.WriteAttributeString("LockTemperature",grids[i,j].LockTemperature.ToString());
				writer.WriteAttributeString("CannotDig",grids[i,j].CannotDig.ToString());
				writer.WriteAttributeString("LockAir",grids[i,j].LockAir.ToString());
				List<Matter> matters = grids[i,j].Matters;
				for(int k=0;k<matters.Count;k++)
				{
					Matter m = matters[k];
					writer.WriteStartElement("Matter");
					writer.WriteAttributeString("Name",m.matterType.Name);
					writer.WriteAttributeString("Mass",m.Mass.ToString(System.Globalization.CultureInfo.InvariantCulture));
					writer.WriteAttributeString("MatterState",Matter.ConvertStateToString(m.currentMatterState));
					writer.WriteEndElement();
				}
				
				writer.WriteEndElement();
			}
		}
		writer.WriteEndElement();
		// Close flushes the output; with CloseOutput left at its default, the caller's stream
		// stays open.
		writer.Close();
	}

	/// <summary>
	/// Replaces any existing array with width by height new cells.
	/// </summary>
	public void Init(int width,int height)
	{
		grids = new MatterGrid[width,height];



		for(int i=0;i<grids.GetLength(0);i++)
		{
			for(int j=0;j<grids.GetLength(1);j++)
			{
				grids[i,j] = new MatterGrid(i,j);
			}
		}

	}

	public int SceneWidth{get{ return grids.GetLength(0);}}
	public int SceneHeight{get{ return grids.GetLength(1);}}

	/// <summary>
	/// Returns null for out-of-range coordinates instead of throwing; AddShiTou's neighbour scans
	/// depend on this.
	/// </summary>
	public MatterGrid GetGrid(int i,int j)
	{
		if(i<0 || j<0 || i>=grids.GetLength(0) || j>=grids.GetLength(1))
			return null;
		return grids[i,j];
	}
	/// <summary>
	/// Every cell gets one solid coal matter with mass equal to coal's solid density, 1800, at a
	/// random temperature from -100 to 200.
	/// </summary>
	public void TestData()
	{
		for(int i=0;i<grids.GetLength(0);i++)
		{
			for(int j=0;j<grids.GetLength(1);j++)
			{
				Matter m= new Matter();
				m.currentMatterState=Matter.MatterState.Solid;

				m.Temperature =UnityEngine.Random.Range(-100f,200f);
				m.matterType=MatterTypeConfig.AllMatters["煤"];
				m.Mass=m.matterType.DensityWhenSolid;
				grids[i,j].AddMatter(m);
			}
		}
	}

	/// <summary>
	/// Resets each cell's timer and then starts the endless coroutine on GlobalCoroutine; calling
	/// this again starts a second coroutine alongside the first.
	/// </summary>
	public void StartUpdate()
	{
		for(int i=0;i<grids.GetLength(0);i++)
		{
			for(int j=0;j<grids.GetLength(1);j++)
			{
				grids[i,j].ResetTime();
			}
		}
		GlobalCoroutine.Instance.StartCoroutine(UpdateCor());
	}

	public IEnumerator UpdateCor()
	{
		while (true)
		{
			for (int i = 0; i < grids.GetLength(0); i++)
			{
				for (int j = 0; j < grids.GetLength(1); j++)
				{
					if ((i + j * grids.GetLength(0) + k) % maxk == 0)
					{
						// The cell's own elapsed time drives both its update and every neighbour
						// exchange it starts.
						float time = grids[i,j].GetAndResetTime();
						grids[i, j].Update(time);
						// A pair is exchanged whenever either member is stepped, so both cells of
						// a pair can run the exchange in the same pass.
						MergeWithOther(i, j, time);
						// Locks are applied after the physics, so the exchanges cannot leave a
						// locked cell off its values.
						if(grids[i,j].LockTemperature)
						{
							grids[i,j].SetAllMatterTemperature(grids[i,j].lockedTemperature);
						}
						if(grids[i,j].LockAir)
						{

							// This loop's k is a local that hides the phase field k. Current gas
							// is taken out of Matters from the back, then fresh clones are added,
							// so the stored snapshot itself never enters the cell.
							for(int k=grids[i,j].GasMatter.Count-1;k>=0;k--)
							{
								grids[i,j].Matters.Remove(grids[i,j].GasMatter[k]);
							}
							grids[i,j].GasMatter.Clear();
							for(int k=0;k<grids[i,j].LockedAir.Count;k++)
							{
								grids[i,j].AddMatter(grids[i,j].LockedAir[k].Clone());
							}
						}
						grids[i,j].BroadCastUpdateEvent();
					}
				}
			}
		    // The phase advances only after a full pass and wraps at maxk.
		    k++;
            if (k == maxk)
                k = 0;
			// Unity treats a yielded int like null, so the loop resumes next frame.
			yield return 10;
		}
	}

	public void Update()
	{

	}


	/// <summary>
	/// Only the four orthogonal neighbours are exchanged with; neighbours past an edge are skipped
	/// and diagonals never exchange.
	/// </summary>
	void MergeWithOther(int i,int j,float dtime)
	{
		if(i-1>=0)
		{
			MergeWithOther(grids[i,j],grids[i-1,j],dtime);
		}
		if(i+1<grids.GetLength(0))
		{
			MergeWithOther(grids[i,j],grids[i+1,j],dtime);
		}
		if(j-1>=0)
		{
			MergeWithOther(grids[i,j],grids[i,j-1],dtime);
		}
		if(j+1<grids.GetLength(1))
		{
			MergeWithOther(grids[i,j],grids[i,j+1],dtime);
		}
	}

	/// <summary>
	/// Scratch lists handed to RemoveGasMatter; they are static, so every Scene shares them, and
	/// they are cleared before each use.
	/// </summary>
	static List<Matter> mattersa = new List<Matter>();
	static List<Matter> mattersb = new List<Matter>();
	/// <summary>
	/// Heat goes first, so the gas step sees temperatures after this pair's heat transfer.
	/// </summary>
	void MergeWithOther(MatterGrid a,MatterGrid b,float dtime)
	{

		//如果温度不相同，开始交换能量，相当于传热
		TransfomHeat(a,b,dtime);

		//气体布朗运动，带着温度的布朗运动
		GasBrownianMovement(a,b,dtime);
	}




	private void GasBrownianMovement(MatterGrid a,MatterGrid b,float dtime)
	{

	    // If the cell with the larger Y holds any solid, no gas crosses the pair; solids in the
	    // smaller-Y cell do not block.
	    if (a.Y > b.Y && a.SolidMatter.Count != 0)
	        return;
        if (a.Y < b.Y && b.SolidMatter.Count != 0)
            return;

		float agasvolume=a.GetGasVolume();
		float bgasvolume=b.GetGasVolume();
		// Both cells need gas volume, which also keeps the volume ratios below from dividing by
		// zero.
		if(agasvolume==0 || bgasvolume==0)
		    return;

		float sgasvolume=Mathf.Min(agasvolume,bgasvolume);


		float amin=Mathf.Min(a.Temperature,b.Temperature);

		// The fuller side moves a smaller share, e.g. volumes 0.5 and 1 give ratios 1 and 0.5. The
		// temperature term uses the colder cell's degrees above absolute zero, capped at 5.
		float abrownian=sgasvolume/(agasvolume)*GlobalConst.BrownianMovement*dtime*( Mathf.Min(5,amin-GlobalConst.AbsoluteZero)* GlobalConst.BrownianMovementTemperature +1);
		float bbrownian=sgasvolume/(bgasvolume)*GlobalConst.BrownianMovement*dtime*( Mathf.Min(5,amin-GlobalConst.AbsoluteZero)* GlobalConst.BrownianMovementTemperature +1);

		// A pressure surplus raises the higher side's amount and lowers the other's. The boost is
		// 10 rather than 2 when the higher-pressure cell has the smaller Y; e.g. 120 against 100
		// below gives +10*0.2*dtime.
		if(a.GetGasPressure()>b.GetGasPressure())
		{

		    if (a.Y < b.Y)
		    {
                abrownian +=  10 * (a.GetGasPressure() / b.GetGasPressure() - 1)*dtime;
                bbrownian +=  2 * (1 - a.GetGasPressure() / b.GetGasPressure())*dtime;
					
		    }
		    else
		    {
                abrownian += 2 * (a.GetGasPressure()/b.GetGasPressure() - 1)*dtime;
                bbrownian += 2 * (1-a.GetGasPressure() / b.GetGasPressure())*dtime;
            }

		}
		if(b.GetGasPressure()>a.GetGasPressure())
		{

		    if (b.Y < a.Y)
		    {
		        bbrownian += 10 * (b.GetGasPressure() / a.GetGasPressure() - 1) * dtime;
                abrownian += 2 * (1 - b.GetGasPressure() / a.GetGasPressure()) * dtime;	
		    }
		    else
		    {
		        bbrownian += 2 * (b.GetGasPressure() / a.GetGasPressure() - 1) * dtime;;
				abrownian += 2 * (1 - b.GetGasPressure() / a.GetGasPressure()) * dtime;
		    }

		    
		}

		//如果高度比大。
		if(b.Y>a.Y && b.Temperature<a.Temperature)
		{
			// When the smaller-Y cell is warmer, it sends 0.1 more per degree per second and the
			// other sends that much less.
			abrownian+=0.1f*(a.Temperature-b.Temperature)*dtime;
			bbrownian-=0.1f*(a.Temperature-b.Temperature)*dtime;
		}
		else if(b.Y<a.Y && b.Temperature>a.Temperature)
		{
			bbrownian+=0.1f*(b.Temperature-a.Temperature)*dtime;
			abrownian-=0.1f*(b.Temperature-a.Temperature)*dtime;
		}

		// Each amount is clamped to 0..0.8 before any gas is removed.
		abrownian = Mathf.Clamp(abrownian,0,0.8f);

		bbrownian = Mathf.Clamp(bbrownian,0,0.8f);
		
		// The net a-to-b amount per second is recorded for MatterGridBehaviour, a into gasMovement
		// and b into gasMovement2 with the opposite sign. The early returns above leave the
		// previous values unchanged.
		float movementAmount = abrownian - bbrownian;


		int directionA=0;
		int directionB=0;
		if(a.Y==b.Y)
		{
			if(a.X<b.X)
			{
				directionA=1;
				directionB=3;
			}else
			{
				directionA=3;
				directionB=1;
			}
		}else
		if(a.Y<b.Y)
		{
		    directionA = 0;
		    directionB = 2;
		}else 
		{
		    directionA = 2;
		    directionB = 0;
        }

        a.gasMovement[directionA] = movementAmount/dtime;
        b.gasMovement2[directionB] = -movementAmount/dtime;






        mattersa.Clear();
        mattersb.Clear();


        // Both removals happen before either addition, so gas taken from one cell is not sent
        // straight back within this call.
        List<Matter> ms = a.RemoveGasMatter(abrownian, (b.Y - a.Y),ref mattersa);

        List<Matter> msb = b.RemoveGasMatter(bbrownian, (a.Y - b.Y),ref mattersb);




		//加到a
		for (int i = 0; i < msb.Count; i++)
		{
			// Matter that AddMatter refuses is deleted, so that mass leaves the simulation.
			bool addsucess=a.AddMatter(msb[i]);
			if(!addsucess)
			{
				Matter.Delete(msb[i]);
			}
		}

		//加到b
		for (int i = 0; i < ms.Count; i++)
		{
			bool addsucess=b.AddMatter(ms[i]);
			if(!addsucess)
			{
				Matter.Delete(ms[i]);
			}
		}






	}

	void TransfomHeat(MatterGrid a, MatterGrid b, float dtime)
	{
        // Energy moves from a to b in proportion to the temperature difference, the smaller of the
        // two transfer coefficients and dtime; an empty cell blocks it.
        if (a.TotalMass == 0f || b.TotalMass == 0)
            return;
		float alinv = Mathf.Min(a.AverageHeatTransferCoefficient,b.AverageHeatTransferCoefficient);

        float c = a.Temperature - b.Temperature;
        float aenergychange = c*alinv*dtime;




        // This estimates the temperature step the transfer would cause, and timess is ten times
        // its ratio to the difference. E.g. difference 10 and estimate 3 give 3 substeps of
        // dtime/3, each recomputing the difference. Above 10, only ten substeps of dtime/timess
        // run.
        float deltaTemperature = aenergychange/((a.AverageSpecificHeat+b.AverageSpecificHeat)*Mathf.Min(a.TotalMass,b.TotalMass));


        int timess = (int) (deltaTemperature / c *10);
        if (timess < 0)
            timess = -timess;
        if (timess <= 1)
        {
            a.EnergyChange(-aenergychange);
            b.EnergyChange(aenergychange);
        }
        else
        {
            for (int i = 0; i < Mathf.Min(10, timess); i++)
            {
                c = a.Temperature - b.Temperature;
                aenergychange = c*alinv*(dtime/timess);


                a.EnergyChange(-aenergychange);
                b.EnergyChange(aenergychange);
            }
        }
        


	}

	/// <summary>
	/// Sums over every cell; GetTotalMass below does the same for mass.
	/// </summary>
	public float GetTotalEnergy()
	{
		float re=0;
		for(int i=0;i<grids.GetLength(0);i++)
		{
			for(int j=0;j<grids.GetLength(1);j++)
			{
				re+=grids[i,j].GetTotalEnergy();
			}
		}
		return re;
	}

	public float GetTotalMass()
	{
		float re=0;
		for(int i=0;i<grids.GetLength(0);i++)
		{
			for(int j=0;j<grids.GetLength(1);j++)
			{
				re+=grids[i,j].TotalMass;
			}
		}
		return re;
	}

	public float GetDataMyType(int x,int y,LayerMesh.DataType type)
	{
		// Maps a cell value to 0..1 for the overlay, using the breakpoints passed to GetDataValue;
		// other data types give 0. x and y must be in range, since GetGrid's null is not checked.
		if(type==LayerMesh.DataType.Temperature)
		{
            return GetDataValue(GetGrid(x,y).Temperature,-30,0,0.2f,40,0.8f,80);
        }else
		if(type==LayerMesh.DataType.GasPressure)
		{//0-90 0,2 90-120 0.2-0.8 120-1000 0.8-1
			return GetDataValue(GetGrid(x,y).GetGasPressure(),0,90,0.2f,120,0.8f,1000);
		}else
		if(type==LayerMesh.DataType.O2)
		{
			return GetDataValue(GetGrid(x,y).GetMatterTypeMass("氧气"),0,0.1f,0.3f,0.3f,0.8f,1f);
		}
		return 0;
	}

	/// <summary>
	/// Piecewise-linear: 0 below startvalue, then rising to p0afterChange at p0value, p1AfterChange
	/// at p1value and 1 at endvalue, staying 1 beyond. E.g. temperature 20 gives 0.2 + 20/40*0.6 =
	/// 0.5.
	/// </summary>
	static float GetDataValue(float v,float startvalue,float p0value,float p0afterChange,float p1value,float p1AfterChange,float endvalue)
	{
		if(v<startvalue)
		{
			return 0;
		}else if(v<p0value)
		{
			return (v-startvalue)/(p0value-startvalue)*p0afterChange;
		}else if(v<p1value)
		{
			return (p0afterChange) + (v-p0value)/(p1value-p0value)*(p1AfterChange-p0afterChange);
		}else if(v<endvalue)
		{

			return (p1AfterChange)+(v-p1value)/(endvalue-p1value)*(1-p1AfterChange);
		}
		return 1f;
	}


	/// <summary>
	/// Fills the cell's free solid volume with stone at the cell temperature, then removes all of
	/// its gas and shares it among neighbours found through MainGame.Instance.Scene.
	/// </summary>
	public void AddShiTou(int x,int y)
	{
		MatterGrid mg = GetGrid(x,y);
		if(mg==null)
			return;

		float solidSum=mg.GetSolidVolume();
		// A cell already over one is left alone; at exactly 1, a zero-mass stone is still added.
		if(solidSum>1)
			return;

		float leftvolume=1-solidSum;

		Matter m = new Matter();
		m.Temperature=mg.Temperature;
		m.matterType=MatterTypeConfig.AllMatters["石头"];
		// Mass is density times free volume, e.g. solid volume 0.25 gives 1800*0.75 = 1350.
		m.Mass=m.matterType.DensityWhenSolid*leftvolume;
		mg.AddMatter(m);


		// The gas is copied out first, so it is still available to share after GasMatter is
		// cleared.
		List<Matter> gassMatter = new List<Matter>();
		for(int i=0;i<mg.GasMatter.Count;i++)
		{
			gassMatter.Add(mg.GasMatter[i]);
		}
		for(int i=0;i<mg.GasMatter.Count;i++)
		{
			mg.Matters.Remove(mg.GasMatter[i]);
		}
		mg.GasMatter.Clear();
		int canUseSpaceCount = 0;
		for(int i=-1;i<=1;i++)
		{
			for(int j=-1;j<=1;j++)
			{
				if(i==0&&j==0)
					continue;
				MatterGrid nearMg=MainGame.Instance.Scene.GetGrid(x+i,y+j);
				if(nearMg!=null)
				{
					float nearSolidVolume= nearMg.GetSolidVolume();
					if(nearSolidVolume<1)
					{
						canUseSpaceCount++;
					}
				}
			}
		}
		// With no open neighbour, the removed gas is not placed anywhere.
		if(canUseSpaceCount==0)
		return;

		for(int i=-1;i<=1;i++)
		{
			for(int j=-1;j<=1;j++)
			{
				if(i==0&&j==0)
					continue;
				MatterGrid nearMg=MainGame.Instance.Scene.GetGrid(x+i,y+j);
				if(nearMg!=null&&nearMg.GetSolidVolume()<1)
				{
					for(int k=0;k<gassMatter.Count;k++)
					{
						Matter addm = gassMatter[k].Clone();
						// Each of the up to eight neighbours with solid volume under one gets
						// mass/count of every gas, e.g. a third each when three are open.
						addm.Mass=gassMatter[k].Mass/canUseSpaceCount;
						nearMg.AddMatter(addm);
					}
				}
			}
		}
	}
	/// <summary>
	/// Takes every solid out of Matters and clears both solid lists; the removed mass goes nowhere
	/// else.
	/// </summary>
	public void RemoveSolid(int x,int y)
	{
		MatterGrid mg = GetGrid(x,y);
		if(mg==null)
			return;

		for(int i=0;i<mg.SolidMatter.Count;i++)
		{
			mg.Matters.Remove(mg.SolidMatter[i]);
		}
		mg.SolidMatter.Clear();
		mg.SolidMatterByMassShowPriority.Clear();
	}

}
