/*
 * Fills one inspector row for a single matter. Gases show their mass in grams and a pressure
 * computed from the grid's gas volume and temperature; other states show whole kilograms and a
 * volume to one decimal.
 */
using UnityEngine;
using UnityEngine.UI;

public class MatterView : MonoBehaviour {
    public Text Name;
    public Text State;
    public Text Mass;
    public Text PresureOrVolume;

    Matter _m;
    MatterGrid _mg;

    public void SetMatter(Matter m,MatterGrid mg)
    {
        _m = m;
        _mg = mg;

        Name.text = m.matterType.Name;
        State.text = GetStateName( _m.currentMatterState);
        if (_m.currentMatterState == Matter.MatterState.Gas) {
            // Kilograms times 1000, rounded to a whole number: 0.012 kg shows as 12g.
            Mass.text = (_m.Mass*1000).ToString("0") + "g";
            PresureOrVolume.text = _m.GetGasPressure(_mg.GetGasVolume(),_mg.Temperature).ToString("0") + "KPa";
        } else {
            Mass.text = _m.Mass.ToString("0") + "Kg";
            PresureOrVolume.text = _m.GetVolume().ToString("0.0") + "m³";
        }
    }

    string GetStateName(Matter.MatterState ms)
    {
        // Returns a one-character label for each state and a fallback for anything else.
        switch (ms) {
            case Matter.MatterState.Gas:
                return "气";
            case Matter.MatterState.Solid:
                return "固";
            case Matter.MatterState.Liquid:
                return "液";
            default:
                return "无";
        }
    }

}
