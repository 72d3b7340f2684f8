/*
 * Shows a row's one-based position, _num + 1, so row 0 reads "1", and colours that text by the
 * toggle state. EmptyTuple leaves the text unchanged.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class IVShotLogRowIndex : IVShotLogRow
{
    [Space]
    [SerializeField]
    private TMP_Text _index;

    [Space]
    [SerializeField]
    private Color _higlighted;
    [SerializeField]
    private Color _normal;

    public override void SetLog(IVSessionSO sessionSO, IVShotLog log, int num, ToggleGroup toggleGroup)
    {
        base.SetLog(sessionSO, log, num, toggleGroup);

        _toggle.onValueChanged.AddListener(OnToggleChanged);
    }

    public override void UpdateTuple()
    {
        _index.text = (_num + 1).ToString();
    }

    public override void EmptyTuple()
    {
    }

    private void OnToggleChanged(bool isOn)
    {
        _index.color = isOn ? _higlighted : _normal;
    }
}
