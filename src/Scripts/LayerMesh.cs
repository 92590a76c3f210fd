/*
 * Draws a translucent colour overlay of one scene quantity over the grid. Every 20 frames
 * UpdateMesh builds the mesh on first use. It then hides the renderer when the shared type is
 * None, or samples MainGame's scene per cell, maps each value onto a three-stop colour ramp and
 * re-uploads the vertex colours. Each cell gets a small quad plus triangles bridging to its
 * neighbours, so colours blend between cells.
 */
using UnityEngine;

public class LayerMesh : MonoBehaviour {
    public enum DataType
    {
        Temperature,
        GasPressure,
        O2,
        PM10,
        None,
    }

    /// <summary>
    /// Shared by all instances through the static SetDataytype; starts as None, so the overlay
    /// stays hidden until a type is picked.
    /// </summary>
    static DataType currentDataType = DataType.None;

    MeshFilter _mf;
    MeshRenderer _mr;
    int k = 0;

    Mesh _layerMesh;
    Color32[] _colors;
	// Use this for initialization
	void Start () {
        _mf = GetComponent<MeshFilter>();
        _mr = gameObject.GetComponent<MeshRenderer>();
	}
	
	// Update is called once per frame
	void Update () {
        // Frame counter: the overlay refreshes on every 20th frame, not on every frame.
        k++;
        if (k == 20) {
            UpdateMesh();
            k = 0;
        }
	}

    void CreateMesh()
    {
        _layerMesh = _mf.mesh;

        // Cells span a ring one wider than the scene on each side: a 10x8 scene gives 12x10 cells
        // and 480 vertices, four per cell.
        Vector3[] vertices = new Vector3[(MainGame.Instance.Scene.SceneWidth+2) * (MainGame.Instance.Scene.SceneHeight+2)*4];
        for (int i = 0; i < MainGame.Instance.Scene.SceneWidth+2; ++i) {
            for (int j = 0; j < MainGame.Instance.Scene.SceneHeight+2; ++j) {
                // Cell (i, j) sits at world x i-1, y j-1, so cell 0 lies left of the scene; its
                // vertices form an inner square from 0.25 to 0.75, counter-clockwise from
                // bottom-left.
                vertices[4 * (j * ( MainGame.Instance.Scene.SceneWidth + 2) + i)] = new Vector3(i - 1 + 0.25f, j - 1 + 0.25f, 0);
                vertices[4 * (j * (MainGame.Instance.Scene.SceneWidth + 2) + i) + 1] = new Vector3(i - 1 + 0.75f, j - 1 + 0.25f, 0);
                vertices[4 * (j * (MainGame.Instance.Scene.SceneWidth + 2) + i) + 2] = new Vector3(i - 1 + 0.75f, j - 1 + 0.75f, 0);
                vertices[4 * (j * (MainGame.Instance.Scene.SceneWidth + 2) + i) + 3] = new Vector3(i - 1 + 0.25f, j - 1 + 0.75f, 0);
            }
        }
        _layerMesh.vertices = vertices;
        int s = 4;
        // Room for 24 indices (8 triangles) per cell; only cells with i < SceneWidth and j <
        // SceneHeight are written, so the other entries stay zero and form degenerate triangles
        // that draw nothing.
        int[] indices = new int[(MainGame.Instance.Scene.SceneWidth+2) * (MainGame.Instance.Scene.SceneHeight+2) * 6 * s];
        for (int i = 0; i < MainGame.Instance.Scene.SceneWidth; ++i) {
            // Per cell: triangles 1-2 fill its own square, 3-4 bridge to the right neighbour's
            // vertices 3 and 0, 5-6 bridge to the upper neighbour's vertices 0 and 1, and 7-8 fill
            // the corner gap from this cell's vertex 2, the upper cell's 1, the upper-right cell's
            // 0 and the right cell's 3. In a 12-cell row, cell (0,0) bridges to vertex bases 4, 48
            // and 52.
            for (int j = 0; j < MainGame.Instance.Scene.SceneHeight; ++j) {
                //1
                indices[s * 6 * (j * (MainGame.Instance.Scene.SceneWidth+2) +i)] = 4 * (j * (MainGame.Instance.Scene.SceneWidth+2) + i);
                indices[s * 6 * (j * (MainGame.Instance.Scene.SceneWidth+2) +i) + 1] = 4 * (j * (MainGame.Instance.Scene.SceneWidth+2) + i) + 2;
                indices[s * 6 * (j * (MainGame.Instance.Scene.SceneWidth+2) +i) + 2] = 4 * (j * (MainGame.Instance.Scene.SceneWidth+2) + i) + 1;
                //2
                indices[s * 6 * (j * (MainGame.Instance.Scene.SceneWidth+2) +i) + 3] = 4 * (j * (MainGame.Instance.Scene.SceneWidth+2) + i);
                indices[s * 6 * (j * (MainGame.Instance.Scene.SceneWidth+2) +i) + 4] = 4 * (j * (MainGame.Instance.Scene.SceneWidth+2) + i) + 3;
                indices[s * 6 * (j * (MainGame.Instance.Scene.SceneWidth+2) +i) + 5] = 4 * (j * (MainGame.Instance.Scene.SceneWidth+2) + i) + 2;
                //3
                indices[s * 6 * (j * (MainGame.Instance.Scene.SceneWidth+2) +i) + 6] = 4 * (j * (MainGame.Instance.Scene.SceneWidth+2) + i) + 1;
                indices[s * 6 * (j * (MainGame.Instance.Scene.SceneWidth+2) +i) + 7] = 4 * (j * (MainGame.Instance.Scene.SceneWidth+2) + i) + 2;
                indices[s * 6 * (j * (MainGame.Instance.Scene.SceneWidth+2) +i) + 8] = 4 * (j * (MainGame.Instance.Scene.SceneWidth+2) + i + 1) + 3;
                //4
                indices[s * 6 * (j * (MainGame.Instance.Scene.SceneWidth+2) +i) + 9] = 4 * (j * (MainGame.Instance.Scene.SceneWidth+2) + i) + 1;
                indices[s * 6 * (j * (MainGame.Instance.Scene.SceneWidth+2) +i) + 10] = 4 * (j * (MainGame.Instance.Scene.SceneWidth+2) + i + 1) + 3;
                indices[s * 6 * (j * (MainGame.Instance.Scene.SceneWidth+2) +i) + 11] = 4 * (j * (MainGame.Instance.Scene.SceneWidth+2) + i + 1);
                //5
                indices[s * 6 * (j * (MainGame.Instance.Scene.SceneWidth+2) +i) + 12] = 4 * (j * (MainGame.Instance.Scene.SceneWidth+2) + i) + 3;
                indices[s * 6 * (j * (MainGame.Instance.Scene.SceneWidth+2) +i) + 13] = 4 * ((j + 1) *( MainGame.Instance.Scene.SceneWidth +2)+ i);
                indices[s * 6 * (j * (MainGame.Instance.Scene.SceneWidth+2) +i) + 14] = 4 * ((j + 1) * (MainGame.Instance.Scene.SceneWidth+2) + i) + 1;
                //6
                indices[s * 6 * (j * (MainGame.Instance.Scene.SceneWidth+2) +i) + 15] = 4 * (j * (MainGame.Instance.Scene.SceneWidth+2)+ i) + 3;
                indices[s * 6 * (j * (MainGame.Instance.Scene.SceneWidth+2) +i) + 16] = 4 * ((j + 1) * (MainGame.Instance.Scene.SceneWidth+2)+ i) + 1;
                indices[s * 6 * (j * (MainGame.Instance.Scene.SceneWidth+2) +i) + 17] = 4 * (j * (MainGame.Instance.Scene.SceneWidth+2) + i) + 2;
                //7
                indices[s * 6 * (j * (MainGame.Instance.Scene.SceneWidth+2) +i) + 18] = 4 * (j * (MainGame.Instance.Scene.SceneWidth+2) + i) + 2;
                indices[s * 6 * (j * (MainGame.Instance.Scene.SceneWidth+2) +i) + 19] = 4 * ((j + 1) * (MainGame.Instance.Scene.SceneWidth+2) + i) + 1;
                indices[s * 6 * (j * (MainGame.Instance.Scene.SceneWidth+2) +i) + 20] = 4 * ((j + 1) * (MainGame.Instance.Scene.SceneWidth+2) + (i + 1));
                //8
                indices[s * 6 * (j * (MainGame.Instance.Scene.SceneWidth + 2) + i) + 21] = 4 * (j * (MainGame.Instance.Scene.SceneWidth + 2) + i) + 2;
                indices[s * 6 * (j * (MainGame.Instance.Scene.SceneWidth + 2) + i) + 22] = 4 * ((j + 1) * (MainGame.Instance.Scene.SceneWidth + 2) + (i + 1));
                indices[s * 6 * (j * (MainGame.Instance.Scene.SceneWidth + 2) + i) + 23] = 4 * (j * (MainGame.Instance.Scene.SceneWidth + 2) + i + 1) + 3;
            }
        }
        // Vertices must be assigned before SetIndices, which checks the indices against the vertex
        // count.
        _layerMesh.SetIndices(indices, MeshTopology.Triangles, 0);
        _mf.mesh = _layerMesh;

        _colors = new Color32[(MainGame.Instance.Scene.SceneWidth+2) * (MainGame.Instance.Scene.SceneHeight+2) * 4];
        UpdateValue();
        // Passing false keeps the CPU-side copy, so later refreshes can rewrite the colours.
        _layerMesh.UploadMeshData(false);
    }

    public static void SetDataytype(DataType dt)
    {
        currentDataType = dt;
    }

    public void UpdateMesh()
    {
        // The mesh is built on the first refresh, even while the type is None.
        if (_layerMesh == null)
            CreateMesh();
        if(currentDataType == DataType.None)
        {
            _mr.enabled = false;
            return;
        }
        _mr.enabled = true;
        UpdateValue();
        _layerMesh.UploadMeshData(false);
    }

    public void UpdateValue()
    {
        for (int i = 0; i < MainGame.Instance.Scene.SceneWidth + 2; ++i) {
            for (int j = 0; j < MainGame.Instance.Scene.SceneHeight + 2; ++j) {
                // Border cells clamp to the nearest scene cell: for width 10, i = 0 and i = 1 both
                // read column 0 and i = 11 reads column 9, so the outer ring repeats the edge
                // values.
                int idx = Mathf.Min(MainGame.Instance.Scene.SceneWidth - 1, Mathf.Max(0, i - 1));
                int idy = Mathf.Min(MainGame.Instance.Scene.SceneHeight - 1, Mathf.Max(0, j - 1));
                float value = MainGame.Instance.Scene.GetDataMyType(idx, idy, currentDataType);
                Color c = GetColor(value,currentDataType);
                // Alpha is fixed at 0.3 whatever the ramp returns; all four vertices of a cell
                // share one colour, so blending happens only across the bridging triangles.
                c.a = 0.3f;
                _colors[4 * (j * (MainGame.Instance.Scene.SceneWidth + 2) + i)] = c;
                _colors[4 * (j * (MainGame.Instance.Scene.SceneWidth + 2) + i) + 1] = c;
                _colors[4 * (j * (MainGame.Instance.Scene.SceneWidth + 2) + i) + 2] = c;
                _colors[4 * (j * (MainGame.Instance.Scene.SceneWidth + 2) + i) + 3] = c;
            }
        }
        _layerMesh.colors32 = _colors;
    }
    /// <summary>
    /// Each type picks colours for the values 0, 0.5 and 1; None, or any other type, gives fully
    /// transparent black.
    /// </summary>
    Color GetColor( float value, DataType currentDataType) {
        switch (currentDataType) {
            case DataType.O2:
                return GetColorLerp(value, Color.red, Color.yellow, Color.blue);
            case DataType.Temperature:
                return GetColorLerp(value, Color.blue, Color.yellow, Color.red);
            case DataType.GasPressure:
                return GetColorLerp(value, Color.black, Color.blue, Color.red);
            case DataType.PM10:
                return GetColorLerp(value, Color.blue, Color.yellow, Color.red);
            default:
                return new Color(0, 0, 0, 0);
        }
    }

    Color GetColorLerp(float v, Color color0, Color colorHalf, Color colorOne) {
        // Two linear segments: v = 0.25 gives the midpoint of color0 and colorHalf, and v = 0.75
        // the midpoint of colorHalf and colorOne. Color.Lerp clamps t, so values outside 0..1 stay
        // at the end colours.
        if (v < 0.5f) {
            return Color.Lerp(color0, colorHalf, 2 * v);
        } else {
            return Color.Lerp(colorHalf, colorOne, 2 * v - 1);
        }
    }
}
