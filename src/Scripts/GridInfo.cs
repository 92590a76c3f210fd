/*
 * Inspector panel for one selected grid cell. Awake sets the static Instance and wires the add and
 * remove buttons, and Start pools 20 hidden MatterView rows and starts a once-per-second refresh.
 * SetMatterGrid selects a cell and moves the selection marker. SetInfo copies the cell's totals
 * and per-matter rows into the UI, and the buttons pass the cell's X, Y to the scene to remove a
 * solid or add one.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class GridInfo : MonoBehaviour {
    public Text Mass;
    public Text Temperature;
    public Text GasPressure;
    public GameObject selecting;
    public Button addbutton;
    public Button removebutton;

    public MatterView MassTemplete;

    List<MatterView> currentViews = new List<MatterView>();


    static GridInfo _static;

    public static GridInfo Instance {
        get {
            return _static;
        }
    }

    void Awake() {
        _static = this;
        addbutton.onClick.AddListener(FullWithShiTou);
        removebutton.onClick.AddListener(Dig);
    }

	// Use this for initialization
	void Start () {
        // Clones share the template's parent, so they appear in the same layout; 20 is the pool
        // size that SetInfo relies on.
        for (int i = 0; i < 20; ++i) {
            var templete = Instantiate(MassTemplete, MassTemplete.transform.parent);
            currentViews.Add(templete);
            templete.gameObject.SetActive(false);
        }
	    StartCoroutine( UpdateEverySecond());	
	}
	
	IEnumerator  UpdateEverySecond() {
        while(true){
            yield return new WaitForSeconds(1);
            SetInfo();
        }
	}

    void SetInfo()
    {
        if (_mg != null) {
            int i;
            Mass.text = _mg.TotalMass.ToString("0.0") + "KG";
            Temperature.text = _mg.Temperature.ToString("0.0") + "℃";
            GasPressure.text = _mg.GasPressure.ToString("0.0") + "KPa";
            // Matters.Count must not exceed 20, or currentViews[i] is out of range; the loop below
            // hides the rows beyond the count.
            for (i = 0; i < _mg.Matters.Count; ++i) {
                currentViews[i].gameObject.SetActive(true);
                currentViews[i].SetMatter(_mg.Matters[i], _mg);
            }

            for (i = _mg.Matters.Count; i < 20; ++i) {
                currentViews[i].gameObject.SetActive(false);
            }
        }
    }

    MatterGrid _mg;
    public void SetMatterGrid(MatterGrid mg, Vector3 position)
    {
        // Reselecting the same cell returns early, so neither the text nor the marker position is
        // touched.
        if (_mg == mg)
            return;
        _mg = mg;
        SetInfo();
        selecting.transform.position = position;
    }

    public void Dig() {
	    // Both actions need a selected cell whose CannotDig flag is false.
	    if(_mg!=null&&!_mg.CannotDig){
            MainGame.Instance.Scene.RemoveSolid(_mg.X, _mg.Y);
        }
    }

    public void FullWithShiTou()
    {
        if (_mg != null && !_mg.CannotDig) {
            MainGame.Instance.Scene.AddShiTou(_mg.X , _mg.Y);
        }
    }
}
