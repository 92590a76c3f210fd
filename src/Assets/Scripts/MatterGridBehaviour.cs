/*
 * Draws one MatterGrid cell: a solid mesh whose height follows the cell's solid volume (capped at
 * one) and whose material blends up to three textures, plus gas objects whose UV scroll speeds
 * follow the cell's recorded gas movement. SetMatterGrid binds the grid and subscribes DelayUpdate
 * to its UpdateEvent, so every broadcast from the grid refreshes the visuals. The collider is
 * enabled only while solid matter is shown, which is what makes the cell clickable.
 */
using UnityEngine;
using System.Linq;

[ExecuteInEditMode]
public class MatterGridBehaviour:MonoBehaviour
{
	public GameObject Solid;//固体 以气泡堆叠的效果显示
	public Material solidM;
	public SpriteRenderer Liquid;//液体 
	public GameObject Gas;//气体
	public UVTileSpeed []Gasuv;

	public Collider2D collider;
	public SpriteRenderer editorShow;

	public MatterGrid mg;


	float currentshowTemperature = float.NaN;

	/// <summary>
	/// Per-slot blend weights, texture paths and loaded textures for the three channels; the path
	/// cache makes DelayUpdate reload a texture only when a slot's path changes.
	/// </summary>
	float[] SolidShow = new float[3];
	string[] SolidTextureName = new string[3];
	Texture2D[] SolidTexture = new Texture2D[3];
	void Awake()
	{
		editorShow.enabled=false;

		// Reading .material gives this renderer its own material instance, so each cell's texture
		// blend stays separate from other cells.
		solidM = Solid.GetComponent<MeshRenderer>().material;

	}

	void Start ()
	{

	}

	// Update is called once per frame
	void Update ()
	{
	
	}

	public void SetMatterGrid(MatterGrid thegrid)
	{
		mg = thegrid;
		thegrid.UpdateEvent += DelayUpdate;
		// Called once right away so the cell is drawn before the grid first broadcasts.
		DelayUpdate();
	}

	public override string ToString()
	{
		return string.Format("当前温度 : {0} , 当前质量 : {1},总能量 {2}",mg.Temperature,mg.TotalMass,mg.GetTotalEnergy());
	}

	public void DelayUpdate()
	{
		#region Solid
		if(mg!=null)
		{
			float solidsum=mg.GetSolidVolume();
			Solid.transform.localScale = new Vector3(1f,Mathf.Min(1f,solidsum),1f);
		}else{

		}
		int showmattercount = Mathf.Min(mg.SolidMatterByMassShowPriority.Count,3);
		if(showmattercount == 0)
		{
			Solid.SetActive(false);
			collider.enabled = false;
		}else
		{

			Solid.SetActive(true);
			collider.enabled = true;
			float sum=0;
			for(int i=0;i<showmattercount;i++)
			{
				// Weight is mass times ShowPriority; e.g. masses 2 and 1 with priorities 1 and 2
				// give weights 2 and 2, so each shows at proportion 0.5.
				SolidShow[i]=mg.SolidMatterByMassShowPriority[i].Mass*mg.SolidMatterByMassShowPriority[i].matterType.ShowPriority;
				sum+=SolidShow[i];

				string mapPath = mg.SolidMatterByMassShowPriority[i].matterType.SolidSpriter;
				if(mapPath!= SolidTextureName[i])
				{
					SolidTexture[i] = AssetLoader.Load<Texture2D>(mapPath, ".png");
					SolidTextureName[i]=mapPath;
				}
			}

			// Unused slots get zero weight, so the textures they still hold add nothing to the
			// blend.
			for(int i=showmattercount;i<3;i++)
			{
				SolidShow[i]=0;
			}
			solidM.SetTexture("_MainTex0" ,SolidTexture[0]);
			solidM.SetTexture("_MainTex1" ,SolidTexture[1]);
			solidM.SetTexture("_MainTex2" ,SolidTexture[2]);

			solidM.SetFloat("_MainTex0Proportion",SolidShow[0]/sum);
			solidM.SetFloat("_MainTex1Proportion",SolidShow[1]/sum);
			solidM.SetFloat("_MainTex2Proportion",SolidShow[2]/sum);

		}
		#endregion


		#region Gas
		if(mg.GetGasPressure() == 0)
		{
			Gas.SetActive(false);
		}else
		{
			Gas.SetActive(true);
			//Up Down Left Right
			Vector2 UpDirection=new Vector2();
			Vector2 DownDirection = new Vector2();
			Vector2 UpDownDirection = new Vector2();
			Vector2 DownUpDirection = new Vector2();

			// Each index averages gasMovement and gasMovement2, which Scene writes as net outflow
			// per second: 0 toward larger Y, 1 toward larger X, 2 toward smaller Y, 3 toward
			// smaller X. Indices 0 and 1 are negated.
			DownUpDirection.y = -(mg.gasMovement[0] + mg.gasMovement2[0])/2.0f;
			DownDirection.y = -(mg.gasMovement[0] + mg.gasMovement2[0])/2.0f;
			UpDownDirection.x = -(mg.gasMovement[1] + mg.gasMovement2[1])/2.0f;
			DownDirection.x = -(mg.gasMovement[1] + mg.gasMovement2[1])/2.0f;
			UpDirection.y = (mg.gasMovement[2] + mg.gasMovement2[2])/2.0f;
			UpDownDirection.y = (mg.gasMovement[2] + mg.gasMovement2[2])/2.0f;
			DownUpDirection.x = (mg.gasMovement[3] + mg.gasMovement2[3])/2.0f;
			UpDirection.x = (mg.gasMovement[3] + mg.gasMovement2[3])/2.0f;
			Gasuv[0].SetSpeed(UpDirection);
			Gasuv[1].SetSpeed(DownUpDirection);
			Gasuv[2].SetSpeed(UpDownDirection);
			Gasuv[3].SetSpeed(DownDirection);
		}
		#endregion


	}
}
