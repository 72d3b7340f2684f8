/*
 * Shows one shot log row through a shared IVShotLogPrinterDR, puts a dash in every column when
 * empty, and recolours all columns between the highlighted and normal colours as the toggle
 * changes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class IVShotLogRowDR : IVShotLogRow
{
    [Space]
    [SerializeField]
    private TMP_Text[] _columns;

    [Space]
    [SerializeField]
    private Color _higlighted;
    [SerializeField]
    private Color _normal;

    // 클래스 간 상관 필요 없는 함수들
    static private IVShotLogPrinterDR _printer;

    public override void SetLog(IVSessionSO sessionSO, IVShotLog log, int num, ToggleGroup toggleGroup)
    {
        base.SetLog(sessionSO, log, num, toggleGroup);

        // Subscribed after base.SetLog, which has already filled the columns through UpdateTuple.
        _toggle.onValueChanged.AddListener(OnToggleChanged);
    }

    public override void UpdateTuple()
    {
        if (_printer == null)
        {
            _printer = new IVShotLogPrinterDR();
        }

        _printer.ToTuple(ref _columns, _log);
    }

    public override void EmptyTuple()
    {
        int size = _columns.Length;

        for (int i = 0; i < size; i++)
        {
            _columns[i].text = "-";
        }
    }

    private void OnToggleChanged(bool isOn)
    {
        int size = _columns.Length;

        for (int i = 0; i < size; i++)
        {
            _columns[i].color = isOn ? _higlighted : _normal;
        }
    }
}
