/*
 * Builds and runs the level. Start loads the map from Resources into a Scene and creates one tile
 * object per grid cell at world position (i, j). It then starts the simulation, records the
 * starting energy and mass totals, and spawns the actor with its controls off. The intro dialog
 * stays up until DialogOver shows the play UI and hands control to the actor. Each frame Update
 * steps the Scene; the actor reaches grid cells through GetMatterGridByWorldPosition and reports
 * defeat through GameOver.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class MainGame : MonoBehaviour
{
    void Start()
    {
        layerbox.SetActive(false);
        gridInfo.SetActive(false);
        Tip.SetActive(false);
        Left.SetActive(false);
        Controller.SetActive(false);
        dialog.SetActive(true);
        GameOverObj.SetActive(false);
        ChenguanTip.SetActive(false);

        Stream s = LoadFromFile("Editor/Map.xml");
        _scene = Scene.InitFrom(s);
        _grids = new MatterGridBehaviour[_scene.SceneWidth, _scene.SceneHeight];


        for (int i = 0; i < _scene.SceneWidth; i++)
        {
            for (int j = 0; j < _scene.SceneHeight; j++)
            {
                // Each tile sits at integer world coordinates equal to its array index, which lets
                // GetMatterGridByWorldPosition find a cell by truncating a position.
                var o = Instantiate(tile);
                o.name = i + "_" + j;
                o.transform.localPosition = new Vector2(i, j);
                var grid = o.GetComponent<MatterGridBehaviour>();
                grid.SetMatterGrid(_scene.GetGrid(i, j));
                _grids[i, j] = grid;
            }
        }

        _scene.StartUpdate();
        startenergy += _scene.GetTotalEnergy();
        startm += _scene.GetTotalMass();

        // The prefab field is replaced by the spawned instance, so later calls act on the live
        // actor; its controls stay off until DialogOver.
        this.themainController = Instantiate(this.themainController);
        this.themainController.transform.localPosition = new Vector2(5, 8.1f);

        this.themainController.DisableController();
    }

    private static MainGame s_instance;
    MatterGridBehaviour[,] _grids;

    public GameObject layerbox;
    public GameObject gridInfo;

    public GameObject dialog;

    public void DialogOver()
    {
        layerbox.SetActive(true);
        gridInfo.SetActive(true);
        dialog.SetActive(false);
        Tip.SetActive(true);
        Left.SetActive(true);
        Controller.SetActive(true);

        MyInput.Enable = true;
        this.themainController.EnableController();
    }

    public MainGame()
    {
    }

    public static MainGame Instance => s_instance;

    public GameObject Tip;
    public GameObject Left;
    public GameObject Controller;
    public GameObject GameOverObj;
    public GameObject ChenguanTip;

    void Awake()
    {
        // A second MainGame is only logged; the newest one still becomes Instance.
        if (s_instance != null)
        {
            Debug.LogError("存在2个MainGame!!!");
        }

        s_instance = this;
    }

    private Scene _scene = new Scene();

    public Scene Scene => _scene;

    private Stream LoadFromFile(string name)
    {
        // Resources.Load returns null for a missing asset, so a missing map fails at ta.bytes.
        TextAsset ta = Resources.Load<TextAsset>(name);
        return new MemoryStream(ta.bytes);
    }

    public Material layerM;
    public GameObject tile;

    public Actor themainController;
    float startenergy;

    float startm;


    void Update()
    {
        //基础模拟
        _scene.Update();

        //算能量变化
        var e = _scene.GetTotalEnergy();

        float ma = _scene.GetTotalMass();
    }

    void UpdateSceneView()
    {
    }

    //计算当前的格子位置
    public MatterGridBehaviour GetMatterGridByWorldPosition(Vector3 position)
    {
        var x = (int)position.x;
        var y = (int)position.y;

        // The casts truncate toward zero, so positions just below 0 also land in row or column 0;
        // anything past the scene size returns null. Example: (3.7, 2.2) gives _grids[3, 2].
        if (x >= 0 && x < _scene.SceneWidth && y >= 0 && y < _scene.SceneHeight)
        {
            return _grids[x, y];
        }

        return null;
    }

    //改变能量
    public void TestEnergeChange(float e)
    {
        startenergy += e;
    }

    /// <summary>
    /// Both Test methods add to the starting totals recorded in Start.
    /// </summary>
    public void TestAddMatter(Matter m)
    {
        startm += m.Mass;
        startenergy += m.GetTotalEnergy();
    }

    public void GameOver()
    {
        this.GameOverObj.SetActive(true);
        // Besides showing the game-over object, this disables the LeftController component.
        LeftController.instance.enabled = false;
    }

    Coroutine chenguanc;

    public void ShowChengGuanTip()
    {
        // A repeat call restarts the timer, so the tip stays up for 2 s after the latest call.
        if (chenguanc != null)
        {
            StopCoroutine(chenguanc);
            chenguanc = null;
        }
        this.ChenguanTip.SetActive(true);
        chenguanc = StartCoroutine(ShowChenguan());
    }

    IEnumerator ShowChenguan()
    {
        yield return new WaitForSeconds(2);
        this.ChenguanTip.SetActive(false);
        chenguanc = null;
    }
}
