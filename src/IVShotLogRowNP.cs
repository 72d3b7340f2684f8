/*
 * Fills the columns through an IVShotLogPrinterNP created on first use and shared by all rows of
 * this class. Empty rows show a dash in every column, and the toggle does not recolour anything.
 */
using TMPro;
using UnityEngine;

public class IVShotLogRowNP : IVShotLogRow
{
    [Space]
    [SerializeField]
    private TMP_Text[] _columns;

    // 클래스 간 상관 필요 없는 함수들
    static private IVShotLogPrinterNP _printer;

    public override void UpdateTuple()
    {
        if (_printer == null)
        {
            _printer = new IVShotLogPrinterNP();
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
}
