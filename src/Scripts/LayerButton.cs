/*
 * Toggle handlers that choose which value the LayerMesh overlay shows; Total selects None, which
 * hides it. Each handler reads its own toggle's isOn and acts only when that toggle is on, so
 * switching one off changes nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class LayerButton : MonoBehaviour {
    public Toggle temperature;
    public Toggle gasp;
    public Toggle o2;
    public Toggle pm10;
    public Toggle Total;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void OpenLayerView(bool isON)
    {
        // The argument is overwritten, so the result does not depend on the value the event
        // passes.
        isON = Total.isOn ;
        if(isON)
            LayerMesh.SetDataytype(  LayerMesh.DataType.None);
    }

    public void ShowTemperatrue(bool isON) {
        isON = temperature.isOn ;
        if(isON)
            LayerMesh.SetDataytype(  LayerMesh.DataType.Temperature);
    }

    public void ShowGasPressure(bool isON) {
        isON = gasp.isOn ;
        if(isON)
            LayerMesh.SetDataytype(  LayerMesh.DataType.GasPressure);
    }

    public void ShowO2(bool isON) {
        isON = o2.isOn ;
        if(isON)
            LayerMesh.SetDataytype(  LayerMesh.DataType.O2);
    }

    public void ShowPM10(bool isON) {
        isON = pm10.isOn ;
        if(isON)
            LayerMesh.SetDataytype(  LayerMesh.DataType.PM10);
    }

}
