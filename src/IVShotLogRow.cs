using TMPro;
using UnityEngine;
using UnityEngine.UI;

/* 
 * 로그 항목의 최상위 클래스 
 * - 항목을 권장 형식으로 출력합니다.
 * - 항목 배경색 지정
 * - toggleGroup의 관리를 받음. 하이라이팅 여부는 TogglType 클래스에서 개별 컨트롤
 */

public abstract class IVShotLogRow : MonoBehaviour
{
    [SerializeField]
    protected Image _background;

    [SerializeField]
    protected Toggle _toggle;



    protected IVSessionSO _sessionSO;

    protected IVShotLog _log;

    protected int _num;


    /// <summary>
    /// 샷 로그의 데이터 항목을 파싱하여 업데이트
    /// </summary>
    /// <param name="log"></param>
    /// <param name="toggleGroup"></param>
    public virtual void SetLog(IVSessionSO sessionSO, IVShotLog log, int num, ToggleGroup toggleGroup)
    {
        _sessionSO = sessionSO;
        _log = log;

        _num = num;

        _toggle.group = toggleGroup;

        // 배경 색 지정
        Color color = _background.color;
        // Odd rows get black at 15% alpha; even rows keep their colour at alpha 0. For example,
        // num 3 is striped and num 4 is transparent.
        color = num % 2 == 1 ? Color.black : color;
        color.a = num % 2 == 1 ? 0.15f : 0;
        _background.color = color;


        UpdateTuple();
    }

    /// <summary>
    /// 데이터가 업데이트 되지 않아야될 때 호출
    /// </summary>
    public void SetEmpty()
    {
        // 배경 색 지정
        Color color = _background.color;
        color.a = 0;
        _background.color = color;

        EmptyTuple();
    }

    public abstract void UpdateTuple();
    public abstract void EmptyTuple();
}
