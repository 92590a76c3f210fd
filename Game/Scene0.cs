/*
 * Builds scene 0 in code. First come the camera, MainGame, the input object and the layer overlay;
 * then the UI panels, whose parts are wired into MainGame's fields; last the tile, bonfire and
 * player prefabs. Engine.LoadScene runs Build with building set, so no Awake runs until it
 * returns, and then the live objects wake in the order they were made. MakeAsset takes the prefabs
 * out of the engine's lists, so their own scripts never run.
 */
using UnityEngine;
using UnityEngine.UI;

// Scene 0 as the scene file would hold it: its objects, their scripts and every public field, and the prefabs it points to.
public static class Scene0
{
    public static void Build()
    {
        var camera = new GameObject("Main Camera").AddComponent<Camera>();
        camera.orthographic = true;
        camera.orthographicSize = 5;
        camera.transform.localPosition = new Vector3(0, 0, -10);
        new GameObject("GlobalCoroutine").AddComponent<GlobalCoroutine>();
        // MainGame comes before the UI, so that its Start hides the UI before their Starts run.
        var main = new GameObject("MainGame").AddComponent<MainGame>();
        new GameObject("MyInput").AddComponent<MyInput>();
        main.layerM = new Material { name = "layer" };
        // Host.Status reads this object's MeshFilter colours and MeshRenderer state. Its renderer
        // shares MainGame's layer material.
        var overlay = new GameObject("LayerMesh", typeof(MeshFilter), typeof(MeshRenderer), typeof(LayerMesh));
        overlay.GetComponent<MeshRenderer>().sharedMaterial = main.layerM;

        var dialog = Add<Dialog>("dialog", null);
        dialog.text = Add<Text>("Text", dialog.transform);
        var tip = Add<Tip>("Tip", null);
        tip.text = Add<Text>("Text", tip.transform);
        main.dialog = dialog.gameObject;
        main.Tip = tip.gameObject;
        // A bare object with no components; Host reads only its active state.
        main.ChenguanTip = new GameObject("ChenguanTip");

        // Given a RectTransform so Host.Drag can cast it. The rect (0, 0, 400, 400) at the origin
        // puts the joystick centre at (200, 200), where BG is placed.
        var left = new GameObject("Left", typeof(RectTransform)).AddComponent<LeftController>();
        ((RectTransform)left.transform).rect = new Rect(0, 0, 400, 400);
        left.BG = Add<RawImage>("BG", left.transform, true);
        left.BG.transform.localPosition = new Vector3(200, 200);
        left.CenterPoint = Add<RawImage>("CenterPoint", left.BG.transform, true);
        main.Left = left.gameObject;

        var controller = Add<Controller>("Controller", null);
        controller.JumpButton = Add<Button>("JumpButton", controller.transform);
        controller.FireButton = Add<Button>("FireButton", controller.transform);
        main.Controller = controller.gameObject;

        // Each toggle's listener is the matching LayerButton method, which receives the new on
        // state. Host's name "pressure" reaches the gasp toggle.
        var layers = Add<LayerButton>("layerbox", null);
        layers.temperature = Toggle(layers, "temperature", layers.ShowTemperatrue);
        layers.gasp = Toggle(layers, "gasp", layers.ShowGasPressure);
        layers.o2 = Toggle(layers, "o2", layers.ShowO2);
        layers.pm10 = Toggle(layers, "pm10", layers.ShowPM10);
        layers.Total = Toggle(layers, "Total", layers.OpenLayerView);
        main.layerbox = layers.gameObject;

        var info = Add<GridInfo>("gridInfo", null);
        info.Mass = Add<Text>("Mass", info.transform);
        info.Temperature = Add<Text>("Temperature", info.transform);
        info.GasPressure = Add<Text>("GasPressure", info.transform);
        // Not parented, so it is a scene root and its position is a world position; Host reads it
        // as the selected cell.
        info.selecting = new GameObject("selecting");
        info.addbutton = Add<Button>("addbutton", info.transform);
        info.removebutton = Add<Button>("removebutton", info.transform);
        var list = new GameObject("list");
        list.transform.SetParent(info.transform);
        // The template sits under list, whose children Host reads as rows. It is made inactive so
        // Host skips it.
        var row = Add<MatterView>("MassTemplete", list.transform);
        row.Name = Add<Text>("Name", row.transform);
        row.State = Add<Text>("State", row.transform);
        row.Mass = Add<Text>("Mass", row.transform);
        row.PresureOrVolume = Add<Text>("PresureOrVolume", row.transform);
        row.gameObject.SetActive(false);
        info.MassTemplete = row;
        main.gridInfo = info.gameObject;

        var gameOver = Add<GameOver>("GameOverObj", null);
        // The only Button under the game-over object, which Host's "restart" finds.
        Add<Button>("Button", gameOver.transform);
        main.GameOverObj = gameOver.gameObject;

        main.tile = Tile();
        // The bonfire is built first because the player prefab keeps a reference to it.
        main.themainController = Player(Bonfire());
    }

    /// <summary>
    /// The parent is set before the component is added. While the scene is being built,
    /// AddComponent's wake-up returns at once.
    /// </summary>
    static T Add<T>(string name, Transform parent, bool rect = false) where T : Component
    {
        var go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        go.transform.SetParent(parent);
        return go.AddComponent<T>();
    }

    static Toggle Toggle(LayerButton box, string name, UnityEngine.Events.UnityAction<bool> show)
    {
        var toggle = Add<Toggle>(name, box.transform);
        toggle.onValueChanged.AddListener(show);
        return toggle;
    }

    /// <summary>
    /// Sets the box offset to (0.5, 0.5) and puts the object on the named layer, which Host.Start
    /// registers before the scene loads.
    /// </summary>
    static T Collider<T>(string name, Transform parent, string layer) where T : BoxCollider2D
    {
        var box = Add<T>(name, parent);
        box.offset = new Vector2(0.5f, 0.5f);
        box.gameObject.layer = LayerMask.NameToLayer(layer);
        return box;
    }

    static Material Material(string name) { return new Material { name = name }; }

    // The tile prefab: one cell's view.
    static GameObject Tile()
    {
        var tile = new GameObject("tile").AddComponent<MatterGridBehaviour>();
        tile.Solid = Add<MeshRenderer>("Solid", tile.transform).gameObject;
        tile.Solid.GetComponent<MeshRenderer>().sharedMaterial = Material("solid");
        tile.Liquid = Add<SpriteRenderer>("Liquid", tile.transform);
        tile.Gas = new GameObject("Gas");
        tile.Gas.transform.SetParent(tile.transform);
        // Four gas quads under the Gas object, each with its own renderer, material and
        // UVTileSpeed.
        tile.Gasuv = new UVTileSpeed[4];
        for (int i = 0; i < 4; i++)
        {
            var uv = Add<MeshRenderer>("Gasuv" + i, tile.Gas.transform);
            uv.sharedMaterial = Material("gas");
            tile.Gasuv[i] = uv.gameObject.AddComponent<UVTileSpeed>();
        }
        tile.editorShow = Add<SpriteRenderer>("editorShow", tile.transform);
        tile.collider = Collider<BoxCollider2D>("collider", tile.transform, "Scene");
        // A second collider on the MouseClick layer, not kept in any field.
        Collider<BoxCollider2D>("click", tile.transform, "MouseClick");
        Engine.MakeAsset(tile.gameObject);
        return tile.gameObject;
    }

    // The bonfire prefab.
    static GameObject Bonfire()
    {
        var fire = new GameObject("GouHuo", typeof(ParticleSystem)).AddComponent<GouHuo>();
        fire.fireps = fire.GetComponent<ParticleSystem>();
        Engine.MakeAsset(fire.gameObject);
        return fire.gameObject;
    }

    // The player prefab: the actor, its input, its HP bar and its warnings.
    static Actor Player(GameObject bonfire)
    {
        // The three warning children start inactive, so Host reports " none" until one is
        // activated. The hp child's x scale of 50 is what Host prints as the HP bar.
        var actor = new GameObject("Player").AddComponent<Actor>();
        actor.gameObject.AddComponent<ActorInput>().actor = actor;
        actor.GouHuo = bonfire;
        actor.hpdamage = new GameObject("hp");
        actor.hpdamage.transform.SetParent(actor.transform);
        actor.hpdamage.transform.localScale = new Vector3(50, 1, 1);
        actor.cooldamage = Warning("cooldamage", actor);
        actor.yiyanghuatanDamage = Warning("yiyanghuatanDamage", actor);
        actor.noO2damage = Warning("noO2damage", actor);
        Engine.MakeAsset(actor.gameObject);
        return actor;
    }

    static GameObject Warning(string name, Actor actor)
    {
        var warning = new GameObject(name);
        warning.transform.SetParent(actor.transform);
        warning.SetActive(false);
        return warning;
    }
}
