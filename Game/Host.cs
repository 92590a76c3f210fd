/*
 * Drives the game without a window. Start resets the engine, names two layers, registers scene 0
 * and loads it; after that the world moves only through Engine.RunFrame. Execute turns one text
 * command into held keys, mouse presses, joystick drags or direct button and toggle presses, each
 * followed by the frames it needs, and reports a problem as a string instead of throwing. Status
 * reads back, through MainGame.Instance, what the scene shows: the visible panels, the player, the
 * bonfires, the selected cell with its overlay colour, and a text map of the grid.
 */
using System;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

// The host's part of Unity's player: it starts scene 0, turns commands into input and frames, and tells what the screen shows.
public static class Host
{
    /// <summary>
    /// Indexed in step with the toggles array built in Toggle, so "pressure" picks the gasp toggle
    /// and "total" the Total one. Names must match exactly, case included.
    /// </summary>
    static readonly string[] ToggleNames = { "temperature", "pressure", "o2", "pm10", "total" };

    /// <summary>
    /// Reset comes first, so objects, input and time from an earlier run are dropped. The layer
    /// names are registered before the scene is built, because its colliders look up "Scene" and
    /// "MouseClick" by name.
    /// </summary>
    public static void Start()
    {
        Engine.Reset();
        Engine.SetLayer(8, "Scene");
        Engine.SetLayer(9, "MouseClick");
        Engine.RegisterScene(0, Scene0.Build);
        Engine.LoadScene(0);
    }

    /// <summary>
    /// Rounds the time to whole frames of FrameTime (1/30 s). Wait(1) runs 30 frames and Wait(0.1)
    /// runs 3; zero, a negative time or anything under half a frame runs none.
    /// </summary>
    public static void Wait(float seconds)
    {
        for (int i = (int)Math.Round(seconds / Engine.FrameTime); i > 0; i--) Engine.RunFrame();
    }

    // Runs one command; returns what was wrong with it, or null.
    public static string Execute(string line)
    {
        // Empty entries are dropped, so extra spaces are harmless. A blank line gives an empty
        // array, and w[0] then throws into the unknown-command path. Words past those a command
        // uses are ignored.
        string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (w[0])
            {
                case "wait": Wait(Number(w[1])); return null;
                case "hold": Hold(Key(w[1]), Number(w[2])); return null;
                case "press": Hold(Key(w[1]), Engine.FrameTime); return null;
                case "click": Click(Number(w[1]), Number(w[2])); return null;
                case "drag": Drag(Number(w[1]), Number(w[2]), Number(w[3])); return null;
                case "button": return Button(w[1]);
                case "toggle": return Toggle(w[1]);
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException)
        {
        }
        // Reached for a first word that matches no case, and for three caught exceptions: a
        // missing argument (IndexOutOfRangeException), a bad number (FormatException) or an
        // unknown key name (ArgumentException from Enum.Parse). Other exceptions still propagate.
        return "unknown command: " + line.Trim();
    }

    static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    static KeyCode Key(string s) { return Enum.Parse<KeyCode>(s, true); }

    /// <summary>
    /// The key goes down before the first frame, so that frame sees it both held and newly pressed.
    /// After the release one more frame runs, so Hold(key, 0.5) runs 15 + 1 = 16 frames.
    /// </summary>
    static void Hold(KeyCode key, float seconds)
    {
        Input.SetKey(key, true);
        Wait(seconds);
        Input.SetKey(key, false);
        Engine.RunFrame();
    }

    public static void Click(float x, float y)
    {
        // x and y are world coordinates, turned into a screen point by the main camera. The button
        // is down for one frame and up for the next, and GetMouseButtonUp(0) is true in that
        // second frame.
        Input.mousePosition = Camera.main.WorldToScreenPoint(new Vector3(x, y));
        Input.SetMouseButton(0, true);
        Engine.RunFrame();
        Input.SetMouseButton(0, false);
        Engine.RunFrame();
    }

    // Presses the joystick at its centre and holds the pointer dx, dy pixels away.
    public static void Drag(float dx, float dy, float seconds)
    {
        // The joystick centre is the Left object's position plus the middle of its rect. With
        // Scene0's rect (0, 0, 400, 400) at the origin that centre is (200, 200). So "drag 100 0
        // 1" presses at (200, 200) for one frame, holds the pointer at (300, 200) for 30 frames,
        // then releases with one more frame.
        var area = (RectTransform)MainGame.Instance.Left.transform;
        Vector3 centre = area.position + new Vector3(area.rect.x + area.rect.width / 2, area.rect.y + area.rect.height / 2);
        Input.mousePosition = centre;
        Input.SetMouseButton(0, true);
        Engine.RunFrame();
        Input.mousePosition = centre + new Vector3(dx, dy);
        Wait(seconds);
        Input.SetMouseButton(0, false);
        Engine.RunFrame();
    }

    /// <summary>
    /// Invokes the button's listeners directly instead of clicking at its position, then runs one
    /// frame. A missing or hidden button runs no frame. For restart, the button is the first Button
    /// found under the game-over object, searching only active objects.
    /// </summary>
    public static string Button(string name)
    {
        var main = MainGame.Instance;
        var controller = main.Controller.GetComponent<Controller>();
        var info = main.gridInfo.GetComponent<GridInfo>();
        Button button;
        switch (name)
        {
            case "jump": button = controller.JumpButton; break;
            case "fire": button = controller.FireButton; break;
            case "dig": button = info.removebutton; break;
            case "fill": button = info.addbutton; break;
            case "restart": button = main.GameOverObj.GetComponentInChildren<Button>(); break;
            default: return "unknown button: " + name;
        }
        if (button == null || !button.gameObject.activeInHierarchy) return "the " + name + " button is not shown";
        button.onClick.Invoke();
        Engine.RunFrame();
        // A restart loads scene 0 at the end of that frame; one more frame starts it.
        if (MainGame.Instance != main) Engine.RunFrame();
        return null;
    }

    // The layer toggles form one group: pressing one turns it on and the others off.
    public static string Toggle(string name)
    {
        var box = MainGame.Instance.layerbox.GetComponent<LayerButton>();
        Toggle[] toggles = { box.temperature, box.gasp, box.o2, box.pm10, box.Total };
        int chosen = Array.IndexOf(ToggleNames, name);
        if (chosen < 0) return "unknown toggle: " + name;
        if (!box.gameObject.activeInHierarchy) return "the layer toggles are not shown";
        // Every toggle but the chosen one is set off first, and the chosen one is set on last. For
        // "o2", indices 0, 1, 3 and 4 go off, then 2 goes on.
        for (int i = 0; i < toggles.Length; i++)
            if (i != chosen) toggles[i].isOn = false;
        toggles[chosen].isOn = true;
        Engine.RunFrame();
        return null;
    }

    public static string Status()
    {
        var main = MainGame.Instance;
        var s = new StringBuilder();
        s.AppendFormat(CultureInfo.InvariantCulture, "time {0:0.00} s\n", Time.time);
        if (main.dialog.activeInHierarchy) s.Append("dialog: " + main.dialog.GetComponent<Dialog>().text.text + "\n");
        if (main.Tip.activeInHierarchy) s.Append("tip: " + main.Tip.GetComponent<Tip>().text.text + "\n");
        if (main.ChenguanTip.activeInHierarchy) s.Append("城管 tip: shown\n");
        if (main.GameOverObj.activeInHierarchy) s.Append("game over: shown\n");

        var actor = main.themainController;
        Vector3 p = actor.transform.position;
        // Each active warning object adds its own word, giving for example " cold no-oxygen", or "
        // none" when none is active.
        string warnings = (actor.cooldamage.activeSelf ? " cold" : "") + (actor.yiyanghuatanDamage.activeSelf ? " CO" : "")
            + (actor.noO2damage.activeSelf ? " no-oxygen" : "");
        s.AppendFormat(CultureInfo.InvariantCulture, "player ({0:0.00}, {1:0.00}), HP bar {2:0.0}, warnings:{3}\n",
            p.x, p.y, actor.hpdamage.transform.localScale.x, warnings == "" ? " none" : warnings);
        GouHuo[] fires = UnityEngine.Object.FindObjectsOfType<GouHuo>();
        foreach (var fire in fires)
            s.AppendFormat(CultureInfo.InvariantCulture, "bonfire in cell ({0}, {1}), emission rate {2:0.0}\n",
                (int)fire.transform.position.x, (int)fire.transform.position.y, fire.fireps.emission.rateOverTime);

        var info = main.gridInfo.GetComponent<GridInfo>();
        int sx = -1, sy = -1;
        // A cell counts as selected only while the panel is active and its mass text is not empty.
        // Otherwise sx and sy stay -1, which the overlay line uses to tell that no cell is
        // selected.
        if (info.gameObject.activeInHierarchy && info.Mass.text != "")
        {
            sx = (int)info.selecting.transform.position.x;
            sy = (int)info.selecting.transform.position.y;
            s.AppendFormat("cell ({0}, {1}): {2} {3} {4}\n", sx, sy, info.Mass.text, info.Temperature.text, info.GasPressure.text);
            Transform list = info.MassTemplete.transform.parent;
            for (int i = 0; i < list.childCount; i++)
            {
                var row = list.GetChild(i).GetComponent<MatterView>();
                if (row != info.MassTemplete && row.gameObject.activeSelf)
                    s.Append("  " + row.Name.text + " " + row.State.text + " " + row.Mass.text + " " + row.PresureOrVolume.text + "\n");
            }
        }

        var overlay = UnityEngine.Object.FindObjectsOfType<LayerMesh>()[0];
        Color32[] colors = overlay.GetComponent<MeshFilter>().mesh.colors32;
        int width = main.Scene.SceneWidth, height = main.Scene.SceneHeight;
        // The colour index assumes width + 2 cells per row, the scene's cell (0, 0) at (1, 1) and
        // 4 vertices per cell, and it reads the cell's first vertex. Width 10 and cell (3, 2) give
        // 4 × (3 × 12 + 4) = 160.
        if (!overlay.GetComponent<MeshRenderer>().enabled || colors == null) s.Append("overlay: off\n");
        else if (sx < 0) s.Append("overlay: on\n");
        else s.Append("overlay: on, " + colors[4 * ((sy + 1) * (width + 2) + sx + 1)] + " at the selected cell\n");

        s.Append("map (# solid, . gas, blank empty, P player, F bonfire), top row y = " + (height - 1) + ":\n");
        var cells = new char[width, height];
        for (int x = 0; x < width; x++)
            for (int y = 0; y < height; y++)
            {
                var cell = main.Scene.GetGrid(x, y);
                cells[x, y] = cell.SolidMatter.Count > 0 ? '#' : cell.GasMatter.Count > 0 ? '.' : ' ';
            }
        // Bonfires are marked before the player, so P shows when both share a cell.
        foreach (var fire in fires)
            Mark(cells, fire.transform.position, 'F');
        Mark(cells, p, 'P');
        for (int y = height - 1; y >= 0; y--)
        {
            for (int x = 0; x < width; x++) s.Append(cells[x, y]);
            s.Append('\n');
        }
        return s.ToString();
    }

    static void Mark(char[,] cells, Vector3 position, char c)
    {
        // The int cast truncates toward zero, so positions between -1 and 0 land in row or column
        // 0. Anything else outside the grid is left unmarked.
        int x = (int)position.x, y = (int)position.y;
        if (x >= 0 && y >= 0 && x < cells.GetLength(0) && y < cells.GetLength(1)) cells[x, y] = c;
    }
}
