/*
 * Plays the game end to end through Host, the same entry Program uses: each test starts scene 0
 * with Host.Start, moves time with Host.Wait and sends the text commands Main reads from standard
 * input (hold, press, drag, click, button, toggle). It then checks MainGame.Instance, its scene
 * cells and the UI objects. Play and Basement give shared starting points: the opening dialog
 * over, and the player down in cell (2, 1). The tests run one at a time because they all share one
 * static world that each test reloads.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is one world: the tests take turns in it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One test for each thing the game does, played through scene 0 as Game/ builds it.
public class PlayTests
{
    /// <summary>
    /// Read from MainGame.Instance on every access, so after a restart or a fresh Host.Start it
    /// gives the current game, and a reference kept from before can be checked for destruction.
    /// </summary>
    static MainGame Main { get { return MainGame.Instance; } }
    static Actor Player { get { return Main.themainController; } }
    static Vector3 At { get { return Player.transform.position; } }
    /// <summary>
    /// The x scale of the hp bar is the hp reading: a fresh player shows 50, and anything lower
    /// means damage was taken.
    /// </summary>
    static float HpBar { get { return Player.hpdamage.transform.localScale.x; } }
    static GridInfo Info { get { return Main.gridInfo.GetComponent<GridInfo>(); } }
    /// <summary>
    /// Searched anew on each access, so it sees fires created after the test began.
    /// </summary>
    static GouHuo[] Fires { get { return Object.FindObjectsOfType<GouHuo>(); } }

    /// <summary>
    /// Scene coordinates; the map is 16 by 12 cells, the size Total walks and the start test
    /// counts.
    /// </summary>
    static MatterGrid Cell(int x, int y) { return Main.Scene.GetGrid(x, y); }

    /// <summary>
    /// Looked up by world position, so cell (x, y) sits at world point (x, y), and a click at (x +
    /// 0.5, y + 0.5) lands inside it.
    /// </summary>
    static MatterGridBehaviour Tile(int x, int y) { return Main.GetMatterGridByWorldPosition(new Vector3(x, y)); }

    // Scene 0 loaded and the landlord's dialog over.
    static void Play()
    {
        Host.Start();
        // 7.5 seconds is long enough for the whole dialog: the dialog test sees it closed and the
        // controls shown by then.
        Host.Wait(7.5f);
    }

    // With the joystick, down the stairwell into the basement: the player stands in cell (2, 1).
    static void Basement()
    {
        Play();
        // The joystick dragged 100 to the left for one second, then three seconds for the player
        // to come to rest.
        Host.Execute("drag -100 0 1");
        Host.Wait(3);
    }

    /// <summary>
    /// Adds a value over all 192 cells, so a test can check that gas mass is kept or that a gas
    /// exists nowhere.
    /// </summary>
    static float Total(System.Func<MatterGrid, float> of)
    {
        float sum = 0;
        for (int x = 0; x < 16; x++)
            for (int y = 0; y < 12; y++) sum += of(Cell(x, y));
        return sum;
    }

    static void StripOxygen()
    {
        // Asks each cell for 10 of oxygen; RemoveGasMatter takes all there is when asked for more,
        // so every cell holding less than 10 is emptied of it.
        for (int x = 0; x < 16; x++)
            for (int y = 0; y < 12; y++) Cell(x, y).RemoveGasMatter("氧气", 10);
    }

    static void AddGas(MatterGrid cell, string name, float mass)
    {
        // The gas gets the cell's own temperature, so adding it changes the cell's mass and
        // make-up without pulling its temperature one way or the other.
        cell.AddMatter(new Matter { currentMatterState = Matter.MatterState.Gas, Mass = mass, matterType = MatterTypeConfig.AllMatters[name], Temperature = cell.Temperature });
    }

    [Fact]
    public void StartLoadsTheMapMakesTilesRunsTheSimulationAndDropsThePlayerLocked()
    {
        Host.Start();
        // With no wait, the dialog still holds control, so the key does not move the player: x
        // stays at 5 while the player drops onto the floor at y 7.71.
        Host.Execute("hold d 1");
        Assert.Equal(16 * 12, Object.FindObjectsOfType<MatterGridBehaviour>().Length);
        Assert.Equal("水", Cell(1, 1).SolidMatter[0].matterType.Name);
        Assert.NotEqual(-8f, Cell(5, 6).Temperature);
        Assert.Equal(5f, At.x, 3);
        Assert.Equal(7.71f, At.y, 2);
    }

    [Fact]
    public void DialogSaysTwoLinesThenShowsTheUiAndUnlocksControl()
    {
        Host.Start();
        // At 1 second the first line shows; by 4 seconds the second, with the left panel still
        // hidden; by 7.5 seconds the dialog is gone and the UI and control are back.
        Host.Wait(1);
        var text = Main.dialog.GetComponent<Dialog>().text;
        Assert.StartsWith("这就是你要租的地下室", text.text);
        Host.Wait(3);
        Assert.StartsWith("拿好，这是地下室的钥匙", text.text);
        Assert.False(Main.Left.activeSelf);
        Host.Wait(3.5f);
        Assert.False(Main.dialog.activeSelf);
        Assert.True(Main.layerbox.activeSelf && Main.gridInfo.activeSelf && Main.Left.activeSelf && Main.Controller.activeSelf);
        Host.Execute("hold d 1");
        Assert.True(At.x > 6);
    }

    [Fact]
    public void TipsShowSixLinesFiveSecondsEachThenHide()
    {
        // Play has already used 7.5 seconds. At five seconds per line, the sixth line is up 25
        // seconds after the first and the tip hides at 30.
        Play();
        var text = Main.Tip.GetComponent<Tip>().text;
        Assert.StartsWith("XXX ,居然坑我", text.text);
        Host.Wait(5);
        Assert.StartsWith("连买被子的钱都没有了", text.text);
        Host.Wait(20);
        Assert.StartsWith("提示 注意关注空气环境", text.text);
        Host.Wait(5);
        Assert.False(Main.Tip.activeSelf);
    }

    [Fact]
    public void WalkingMovesThePlayerUntilAWallAndTheCameraFollows()
    {
        Play();
        Host.Execute("hold d 1");
        Assert.True(At.x > 6.5f);
        Assert.Equal(At.x, Camera.main.transform.position.x);
        Host.Execute("hold d 4");
        // Four more seconds of walking right ends against the wall, with x held between 14.6 and
        // 14.65.
        Assert.InRange(At.x, 14.6f, 14.65f);
        Host.Execute("hold a 0.5");
        Assert.True(At.x < 14.5f);
        float x = At.x;
        Host.Execute("drag -100 0 1");
        Assert.True(At.x < x - 1);
    }

    [Fact]
    public void AtMostThreeJumpsBeforeLanding()
    {
        Play();
        // Host.Button returns null when the button was pressed and a message otherwise. Here the
        // first jump comes from the button and the two w presses make three; a fourth in the air
        // does not lift the player, who keeps falling. Once back on the floor at 7.71, jumping
        // works again.
        Assert.Null(Host.Button("jump"));
        Host.Wait(0.3f);
        Assert.True(At.y > 8.3f);
        Host.Execute("press w");
        Host.Execute("press w");
        Host.Wait(1.5f);
        float falling = At.y;
        Host.Execute("press w");
        Assert.True(At.y < falling);
        Host.Wait(5);
        Assert.Equal(7.71f, At.y, 2);
        Host.Execute("press w");
        Host.Wait(0.2f);
        Assert.True(At.y > 8);
    }

    [Fact]
    public void BonfireOnlyOnTheGroundBelowTheStreet()
    {
        Play();
        // On the street the bonfire key only shows ChenguanTip, which hides after about two
        // seconds.
        Host.Execute("press z");
        Assert.True(Main.ChenguanTip.activeSelf);
        Assert.Empty(Fires);
        Host.Wait(2.1f);
        Assert.False(Main.ChenguanTip.activeSelf);
        Host.Execute("drag -100 0 1");
        Host.Wait(3);
        Host.Execute("press w");
        // Pressed in the middle of a jump no fire appears; the fire button two seconds later, with
        // the player down, puts one in cell (2, 1).
        Host.Execute("press z");
        Assert.Empty(Fires);
        Host.Wait(2);
        Assert.Null(Host.Button("fire"));
        var fire = Assert.Single(Fires);
        Assert.Equal(2, (int)fire.transform.position.x);
        Assert.Equal(1, (int)fire.transform.position.y);
    }

    // How much one burn of the bonfire in (2, 1) warms its neighbour (3, 1), with only this much oxygen about.
    static float Heat(GouHuo fire, float oxygen)
    {
        StripOxygen();
        AddGas(Cell(2, 1), "氧气", oxygen);
        float before = Cell(3, 1).Temperature;
        fire.UpdateWrap(0.1f);
        return Cell(3, 1).Temperature - before;
    }

    [Fact]
    public void BonfireBurnsOxygenIntoCo2OrCoAndGoesOutWithoutIt()
    {
        Basement();
        float oxygen = Cell(2, 1).GetMatterTypeMass("氧气");
        Host.Execute("press z");
        Host.Wait(3);
        var fire = Assert.Single(Fires);
        // An emission rate of 100 means the fire is burning; 0 means it is out.
        Assert.Equal(100f, fire.fireps.emission.rateOverTime);
        Assert.True(Cell(2, 1).GetMatterTypeMass("氧气") < oxygen / 2);
        Assert.True(Cell(2, 1).GetMatterTypeMass("二氧化碳") > 0);
        Assert.True(Cell(2, 1).Temperature > 20);
        // With enough oxygen, no carbon monoxide is found anywhere.
        Assert.Equal(0f, Total(c => c.GetMatterTypeMass("一氧化碳")));

        // Slightly short of oxygen, the little fuel burnt to CO gives half heat, the rest full: nearly the heat of enough oxygen.
        float full = Heat(fire, 0.02f);
        Assert.InRange(Heat(fire, 0.0095f) / full, 0.95f, 1f);

        StripOxygen();
        // 0.003 of oxygen is too little, so some fuel burns to carbon monoxide.
        AddGas(Cell(2, 1), "氧气", 0.003f);
        Host.Wait(0.1f);
        Assert.True(Total(c => c.GetMatterTypeMass("一氧化碳")) > 0);
        // Stripping oxygen before each of fifteen 0.1 second steps starves the fire for 1.5
        // seconds; it goes out and is still out two seconds later.
        for (int i = 0; i < 15; i++)
        {
            StripOxygen();
            Host.Wait(0.1f);
        }
        Assert.Equal(0f, fire.fireps.emission.rateOverTime);
        Host.Wait(2);
        Assert.Equal(0f, fire.fireps.emission.rateOverTime);
    }

    [Fact]
    public void ThePlayerBreathesAndLosesHpToColdCoAndLackOfOxygenWithWarnings()
    {
        Play();
        // Right after the dialog only the cold warning is on, the cold has already taken hp below
        // 50, and the player's breathing has put carbon dioxide into the air.
        Assert.True(Player.cooldamage.activeSelf);
        Assert.False(Player.yiyanghuatanDamage.activeSelf || Player.noO2damage.activeSelf);
        Assert.True(HpBar < 50);
        Assert.True(Total(c => c.GetMatterTypeMass("二氧化碳")) > 0);
        float bar = HpBar;
        // Cell (5, 7) is where the player stands on the floor. Carbon monoxide there with all
        // oxygen gone turns on both warnings within 0.2 seconds and costs more than 1 hp.
        AddGas(Cell(5, 7), "一氧化碳", 0.5f);
        StripOxygen();
        Host.Wait(0.2f);
        Assert.True(Player.yiyanghuatanDamage.activeSelf && Player.noO2damage.activeSelf);
        Assert.True(bar - HpBar > 1);
    }

    [Fact]
    public void AtZeroHpTheGameIsOverAndRestartBringsAFreshScene()
    {
        Play();
        // Before the game is over the restart button cannot be pressed, and Host.Button answers
        // with this message.
        Assert.Equal("the restart button is not shown", Host.Button("restart"));
        // 95 seconds of damage with no action brings hp to zero.
        Host.Wait(95);
        Assert.True(Main.GameOverObj.activeSelf);
        Assert.False(LeftController.instance.enabled);
        var old = Main;
        Assert.Null(Host.Button("restart"));
        // Restart destroys the old MainGame; Unity's overloaded == makes a destroyed object equal
        // null.
        Assert.True(old == null);
        Assert.True(Main.dialog.activeSelf);
        Assert.False(Main.GameOverObj.activeSelf);
        Assert.Equal(50f, HpBar);
        Host.Wait(1);
        Assert.NotEqual(-8f, Cell(5, 6).Temperature);
    }

    [Fact]
    public void HeatFlowsToNeighboursWhileTheLockedSkyHolds()
    {
        Host.Start();
        // No Play here: only half a second in, with the dialog still running.
        Host.Wait(0.5f);
        MatterGrid hot = Cell(5, 3), next = Cell(6, 3);
        float before = next.Temperature;
        // Mass times average specific heat times 100 is the energy for about 100 degrees of
        // warming when no state changes on the way.
        hot.EnergyChange(hot.TotalMass * hot.AverageSpecificHeat * 100);
        float t = hot.Temperature;
        Host.Wait(0.2f);
        Assert.True(hot.Temperature < t - 50);
        Assert.True(next.Temperature > before + 1);
        // Row 11 is the top row. Heating it and taking oxygen away is undone within 0.1 seconds:
        // it goes back to -10 and 1.28 of gas.
        var sky = Cell(5, 11);
        sky.EnergyChange(sky.TotalMass * sky.AverageSpecificHeat * 100);
        sky.RemoveGasMatter("氧气", 1);
        Host.Wait(0.1f);
        Assert.Equal(-10f, sky.Temperature, 0);
        Assert.Equal(1.28f, sky.TotalGasMass, 1);
    }

    [Fact]
    public void TilesShowSolidFillTexturesColliderAndGasFlow()
    {
        Host.Start();
        Host.Wait(0.1f);
        // Stone added to cell (1, 1) on top of what is already there: the solid then fills the
        // cell, and the two largest solids set the texture mix, 1600 and 100 of a 1700 total.
        Main.Scene.AddShiTou(1, 1);
        Host.Wait(0.2f);
        MatterGridBehaviour mixed = Tile(1, 1), air = Tile(5, 2);
        Assert.True(mixed.Solid.activeSelf && mixed.collider.enabled);
        Assert.Equal(1f, mixed.Solid.transform.localScale.y, 3);
        Assert.Equal("carbon", mixed.solidM.GetTexture("_MainTex0").name);
        Assert.Equal("slime_mold", mixed.solidM.GetTexture("_MainTex1").name);
        Assert.Equal(1600f / 1700, mixed.solidM.GetFloat("_MainTex0Proportion"), 2);
        Assert.Equal(100f / 1700, mixed.solidM.GetFloat("_MainTex1Proportion"), 2);
        Assert.False(air.Solid.activeSelf || air.collider.enabled);
        Assert.True(air.Gas.activeSelf);

        // Sums the texture offsets of the gas layers of cell (1, 1); after the solid is removed
        // and a second passes, the larger sum shows the layers scrolling.
        System.Func<float> scrolled = () =>
        {
            float sum = 0;
            foreach (var layer in mixed.Gasuv) sum += layer.GetComponent<MeshRenderer>().material.mainTextureOffset.magnitude;
            return sum;
        };
        float before = scrolled();
        Main.Scene.RemoveSolid(1, 1);
        Host.Wait(1);
        Assert.False(mixed.collider.enabled);
        Assert.True(mixed.Gas.activeSelf);
        Assert.True(scrolled() > before);
    }

    /// <summary>
    /// The visible rows of the info list, template left out, each as name, state, mass and pressure
    /// or volume joined by spaces, in list order.
    /// </summary>
    static List<string> Rows()
    {
        var rows = new List<string>();
        Transform list = Info.MassTemplete.transform.parent;
        for (int i = 0; i < list.childCount; i++)
        {
            var row = list.GetChild(i).GetComponent<MatterView>();
            if (row != Info.MassTemplete && row.gameObject.activeSelf)
                rows.Add(row.Name.text + " " + row.State.text + " " + row.Mass.text + " " + row.PresureOrVolume.text);
        }
        return rows;
    }

    [Fact]
    public void ClickingACellShowsItsInfoRefreshedEverySecond()
    {
        Play();
        // The click at (5.5, 8.5) selects cell (5, 8), and the selection marker sits on its
        // lower-left corner.
        Host.Execute("click 5.5 8.5");
        Assert.Equal(new Vector3(5, 8), Info.selecting.transform.position);
        Assert.Equal("1.3KG", Info.Mass.text);
        Assert.EndsWith("℃", Info.Temperature.text);
        Assert.EndsWith("KPa", Info.GasPressure.text);
        Assert.Matches("^氮气 气 9[0-9]{2}g [0-9]+KPa$", Rows()[0]);
        Assert.StartsWith("氧气 气 ", Rows()[1]);
        AddGas(Cell(5, 8), "一氧化碳", 0.1f);
        // 1.1 seconds covers the once-a-second refresh, after which the new gas gets its own row.
        Host.Wait(1.1f);
        Assert.Contains(Rows(), r => r.StartsWith("一氧化碳 气 "));
        Host.Execute("click 10.5 2.5");
        Assert.Equal(new[] { "石头 固 1800Kg 1.0m³" }, Rows());
    }

    [Fact]
    public void DigTakesTheSolidsOutUnlessTheCellCannotBeDug()
    {
        Play();
        Host.Execute("click 10.5 2.5");
        // Cell (10, 2) is stone: digging it returns null and leaves no stone at all. Cell (0, 2)
        // cannot be dug, so its 1800 of stone stays.
        Assert.Null(Host.Button("dig"));
        Assert.Empty(Cell(10, 2).SolidMatter);
        Assert.Equal(0f, Cell(10, 2).GetMatterTypeMass("石头"));
        Host.Execute("click 0.5 2.5");
        Host.Execute("button dig");
        Assert.Equal(1800f, Cell(0, 2).GetMatterTypeMass("石头"));
    }

    [Fact]
    public void FillPutsStoneInAndItsGasIntoNeighboursWithRoomOnly()
    {
        Play();
        Host.Execute("click 9.5 2.5");
        float gas = Total(c => c.TotalGasMass);
        // The fill button pressed through its event directly.
        Info.addbutton.onClick.Invoke();
        Assert.Equal(1f, Cell(9, 2).GetSolidVolume(), 3);
        // The filled cell has no gas left and (10, 2), solid stone, took none, while the total gas
        // mass over the map is the same to three places.
        Assert.Empty(Cell(9, 2).GasMatter);
        Assert.Equal(0f, Cell(10, 2).TotalGasMass);
        Assert.Equal(gas, Total(c => c.TotalGasMass), 3);

        // Marked as not diggable, the cell also refuses fill.
        Cell(5, 2).CannotDig = true;
        Host.Execute("click 5.5 2.5");
        Host.Execute("button fill");
        Assert.Empty(Cell(5, 2).SolidMatter);
    }

    [Fact]
    public void LayerTogglesSwitchTheOverlayAndItsColours()
    {
        Play();
        var overlay = Object.FindObjectsOfType<LayerMesh>()[0];
        // Reads the colour of the first vertex of one quad of the overlay, four vertices per quad.
        System.Func<Color32> stone = () => overlay.GetComponent<MeshFilter>().mesh.colors32[4 * (3 * 18 + 11)];
        Host.Execute("toggle o2");
        // 0.7 seconds lets the overlay redraw after each toggle.
        Host.Wait(0.7f);
        Assert.True(overlay.GetComponent<MeshRenderer>().enabled);
        Assert.Equal(new Color32(255, 0, 0, 76), stone());
        Host.Execute("toggle pressure");
        Host.Wait(0.7f);
        Assert.Equal(new Color32(0, 0, 0, 76), stone());
        Host.Execute("toggle temperature");
        Host.Wait(0.7f);
        Assert.True(stone().b > stone().r);
        Host.Execute("toggle total");
        Host.Wait(0.7f);
        Assert.False(overlay.GetComponent<MeshRenderer>().enabled);
    }

    [Fact]
    public void MapsAreMadeFilledSavedAndReadBack()
    {
        // A bare Scene with no running game: TestData puts 1800 of 煤 at a temperature from -100 to
        // 200 into each of the 3 × 2 cells, and the stream copy must match field by field.
        var scene = new Scene();
        scene.Init(3, 2);
        scene.TestData();
        var stream = new MemoryStream();
        scene.SaveToStream(stream);
        // Rewound so InitFrom reads from the start of what was saved.
        stream.Position = 0;
        var copy = Scene.InitFrom(stream);
        Assert.Equal(3, copy.SceneWidth);
        Assert.Equal(2, copy.SceneHeight);
        for (int x = 0; x < 3; x++)
            for (int y = 0; y < 2; y++)
            {
                Matter coal = Assert.Single(scene.GetGrid(x, y).Matters), read = Assert.Single(copy.GetGrid(x, y).Matters);
                Assert.Equal("煤", coal.matterType.Name);
                Assert.Equal(1800f, coal.Mass);
                Assert.InRange(coal.Temperature, -100, 200);
                Assert.Equal(coal.matterType, read.matterType);
                Assert.Equal(coal.currentMatterState, read.currentMatterState);
                Assert.Equal(coal.Mass, read.Mass);
                Assert.Equal(coal.Temperature, read.Temperature);
            }
    }
}
