/*
 * Keeps a stack of shot histories per club and draws the selected club's shots on a 2D image: a
 * dot at each stop position, an ellipse around them once there are three or more, a trajectory
 * line for the newest shot, and the average and standard deviation of total distance. A scene load
 * draws the axis and subscribes to session changes. A session change rebuilds every club's history
 * from the stored JSON logs and forces a redraw. A finished shot is appended incrementally, and a
 * club change redraws from the stored history. _dotStack, _stopPositions and _totalDistance hold
 * the drawn club's dots, positions and distance sum, and Clear resets all three.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Vectrosity;

public class IVShotHistrory : IVClubGrouping
{
    // <club, 샷 기록>
    private Dictionary<IVClubTypeEnum, Stack<ShotHistory>> _shotHistoryDic = new();

    // 표시 중인 dot
    private Stack<Image> _dotStack = new();

    // 거리 핸들러
    private IVShotResultTotalDistanceHandler _distanceHandler = new();


    [Space, SerializeField]
    private IVSessionSO _currentSession;
    [SerializeField]
    private CanvasGroup _canvasGroup;

    [Space, SerializeField]
    private TMP_Text _averageValueText;
    [SerializeField]
    private TMP_Text _deviationValueText;

    [Space, SerializeField]
    private Color _lineColor;

    private VectorLine _line;

    /// <summary>
    /// Running sum of TotalDistance over the drawn club's shots. It is divided by that club's stack
    /// count for the average and reset to 0 by Clear.
    /// </summary>
    private float _totalDistance = 0f;

    /// <summary>
    /// One-shot flag that makes the next RedrawHistory run even if the club has not changed. It is
    /// cleared as soon as it is used.
    /// </summary>
    private bool _forceRedraw = false;

    protected override void Awake()
    {
        base.Awake();

        // 이벤트 등록
        IVGameEvent.AddListener(IVGameEventEnum.ShotDone, OnShotDone);
        // A Shot hides the panel and InitializedScene shows it again. OnDataMode and OnGraphicMode
        // remove and re-add only this Shot listener.
        IVGameEvent.AddListener(IVGameEventEnum.Shot, OnShot);

        IVGameEvent.AddListener(IVGameEventEnum.SceneLoaded, OnSceneLoaded);
        IVGameEvent.AddListener(IVGameEventEnum.InitializedScene, OnInitializedScene);

        IVGameEvent.AddListener(IVGameEventEnum.ClubChanged, OnClubChanged);

        IVGameEvent.AddListener(IVGameEventEnum.SwitchDataMode, OnDataMode);
        IVGameEvent.AddListener(IVGameEventEnum.SwitchGraphicMode, OnGraphicMode);



        // 선 생성
        _line = new VectorLine("line", new List<Vector2>(), 3f, LineType.Continuous, Joins.Weld);
        // Uses the image object as the line's mask, so the trajectory is limited to the image
        // area.
        _line.SetMask(_imageRectTransform.gameObject);
        _line.texture = _lineTexture;

        _line.rectTransform.localPosition = Vector3.zero;
        _line.rectTransform.anchoredPosition = Vector3.zero;
        // Pivot and anchors at (0, 0.5) put the line's origin at the middle of the left edge.
        _line.rectTransform.pivot = new Vector2(0, 0.5f);
        _line.rectTransform.anchorMax = new Vector2(0, 0.5f);
        _line.rectTransform.anchorMin = new Vector2(0, 0.5f);
        _line.rectTransform.localRotation = Quaternion.identity;
        _line.rectTransform.localScale = Vector3.one;
        // Hidden until the first shot is added; Clear hides it again.
        _line.active = false;

    }

    private void OnDestroy()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.ShotDone, OnShotDone);
        IVGameEvent.RemoveListener(IVGameEventEnum.Shot, OnShot);

        IVGameEvent.RemoveListener(IVGameEventEnum.SceneLoaded, OnSceneLoaded);
        IVGameEvent.RemoveListener(IVGameEventEnum.InitializedScene, OnInitializedScene);


        IVGameEvent.RemoveListener(IVGameEventEnum.ClubChanged, OnClubChanged);

        IVGameEvent.RemoveListener(IVGameEventEnum.SwitchDataMode, OnDataMode);
        IVGameEvent.RemoveListener(IVGameEventEnum.SwitchGraphicMode, OnGraphicMode);

        // Pairs with the subscription made in OnSceneLoaded.
        _currentSession.OnSessionChanged.RemoveListener(OnSessionLoaded);
    }

    /* 이벤트  */
    void OnSceneLoaded()
    {
        DrawAxis();

        // After this, OnSessionLoaded rebuilds the history whenever the session changes.
        _currentSession.OnSessionChanged.AddListener(OnSessionLoaded);
    }

    void OnShotDone()
    {
        AddHistory();
    }

    void OnShot()
    {
        Hide();
    }

    void OnInitializedScene()
    {
        Show();
    }

    void OnClubChanged()
    {
        RedrawHistory();
    }

    void OnDataMode()
    {
        // In data mode a shot no longer hides the panel.
        IVGameEvent.RemoveListener(IVGameEventEnum.Shot, OnShot);
    }

    void OnGraphicMode()
    {
        IVGameEvent.AddListener(IVGameEventEnum.Shot, OnShot);
    }
    /*          */

    public void OnSessionLoaded()
    {
        // Replaces all history, parsing each stored log's JSON back into a shot result.
        _shotHistoryDic.Clear();

        foreach (var pair in _currentSession.ShotLogDictionary)
        {
            _shotHistoryDic.Add(pair.Key, new());

            int count = pair.Value.Count;

            for (int i = 0; i < count; i++)
            {
                IVShotResult shotResult = IVShotResult.FromJson(pair.Value[i].ShotResult);

                ShotHistory history = new();
                history.ShotResult = shotResult;

                List<Vector2> ballPositions = ConvertPoints(shotResult);
                history.ballPositions = ballPositions;

                // Logs are pushed in list order, so the last log ends up on top of the club's
                // stack.
                _shotHistoryDic[pair.Key].Push(history);
            }
        }

        // Setting the current club to Putter and forcing a redraw makes RedrawHistory redraw,
        // even when the player's club really is Putter.
        _currentClub = IVClubTypeEnum.Putter;
        _forceRedraw = true;
        RedrawHistory();
    }

    /* API */
    public void RedrawHistory()
    {
        // Only redraws when the selected club differs from the one drawn or a redraw is forced, so
        // calling it twice for the same club does nothing.
        if (_forceRedraw || _currentClub != IVGameData.CurrentPlayer.currentClub.type)
        {
            _forceRedraw = false;
            Clear();

            _currentClub = IVGameData.CurrentPlayer.currentClub.type;

            // A club with no history gets an empty stack, so the count check below shows dashes.
            Stack<ShotHistory> histories = GetHistories(_currentClub);

            // A Stack enumerates from the top, so shots are visited newest first.
            foreach (ShotHistory history in histories)
            {
                Image dot = _dotPool.GetObject();
                // Every dot gets the normal colour here; only AddHistory highlights a shot.
                dot.color = _normal;
                dot.rectTransform.anchoredPosition = WorldToImagePos(history.ShotResult.StopPosition, history.ShotResult.StartPosition, history.ShotResult.TargetPosition);
                dot.transform.SetAsLastSibling();


                _dotStack.Push(dot);

                _totalDistance += history.ShotResult.TotalDistance;

                _stopPositions.Add(dot.rectTransform.anchoredPosition);
            }

            // The ellipse is drawn only from three stop positions up; with fewer it is hidden.
            if (_stopPositions.Count >= 3)
            {
                _ellipse.DrawMinimumEnclosingEllipse(_stopPositions);
            }
            else
            {
                _ellipse.Hide();
            }

            int count = histories.Count;
            // Returning here keeps the average below from dividing by zero.
            if (count == 0)
            {
                _averageValueText.text = "-";
                _deviationValueText.text = "-";

                return;
            }

            // Example: totals of 100, 110 and 120 give 330 / 3 = 110.
            float average = _totalDistance / count;
            _averageValueText.text = _distanceHandler.OnValueChanged(average, "N1");

            if (count >= 2)
            {
                // For those totals the squared differences are 100 + 0 + 100 = 200; 200 / 3 ≈
                // 66.7, whose root is ≈ 8.2. Dividing by count, not count − 1, gives the
                // population deviation.
                float sum = 0f;
                foreach (var history in histories)
                {
                    float diff = history.ShotResult.TotalDistance - average;
                    sum += diff * diff; // 제곱합
                }

                // 평균으로부터 샷 결과들의 오차를 제곱하여 평균, 루트씌움. 값이 높을수록 평균으로부터 퍼져있는 값
                float deviation = Mathf.Sqrt(sum / count);

                _deviationValueText.text = _distanceHandler.OnValueChanged(deviation, "N1");
            }
            else
            {
                // A single shot has no spread, so a dash is shown.
                _deviationValueText.text = "-";
            }
        }
    }

    /// <summary>
    /// Appends the just-finished shot to its club, highlights its dot, draws its trajectory and
    /// updates the stats without a full redraw. The running total and dot stack are extended, not
    /// rebuilt.
    /// </summary>
    private void AddHistory()
    {
        ShotHistory newHistory = new();
        // Stores a clone of the shared shot result, not the shared object itself.
        newHistory.ShotResult = (IVShotResult)(IVGameData.ShotResult.Clone());
        List<Vector2> ballPositions = ConvertPoints(newHistory.ShotResult);
        newHistory.ballPositions = ballPositions;

        _currentClub = IVGameData.CurrentPlayer.currentClub.type;

        if(_shotHistoryDic.ContainsKey(_currentClub) == false)
        {
            _shotHistoryDic.Add(_currentClub, new ());
        }

        _shotHistoryDic[_currentClub].Push(newHistory);

        // 이전 dot 색상 변경
        if (_dotStack.Count > 0)
        {
            // The previous top dot returns to the normal colour, so only the new dot stays
            // highlighted.
            _dotStack.Peek().color = _normal;
        }
        
        // 새 도트 가져오기
        Image dotImage = _dotPool.GetObject();
        dotImage.color = _highlight;
        dotImage.rectTransform.anchoredPosition = WorldToImagePos(newHistory.ShotResult.StopPosition, newHistory.ShotResult.StartPosition, newHistory.ShotResult.TargetPosition);

        _dotStack.Push(dotImage);

        // 궤적 그리기
        _line.points2 = newHistory.ballPositions;
        _line.SetColor(_lineColor);
        _line.active = true;
        _line.Draw();
        _line.rectTransform.SetAsLastSibling();



        // Moved after the line so the new dot is drawn over it.
        dotImage.transform.SetAsLastSibling();

        _stopPositions.Add(dotImage.rectTransform.anchoredPosition);

        if (_stopPositions.Count >= 3)
        {
            _ellipse.DrawMinimumEnclosingEllipse(_stopPositions);
        }
        else
        {
            _ellipse.Hide();
        }

        _totalDistance += newHistory.ShotResult.TotalDistance;

        // Count is at least 1 because a history was just pushed, so this never divides by zero.
        int count = _shotHistoryDic[_currentClub].Count;
        float average = _totalDistance / count;

        _averageValueText.text = _distanceHandler.OnValueChanged(average, "N1");

        if (count >= 2)
        {
            float sum = 0f;
            foreach (var history in _shotHistoryDic[_currentClub])
            {
                float diff = history.ShotResult.TotalDistance - average;
                sum += diff * diff; // 제곱합
            }
            float deviation = Mathf.Sqrt(sum / count);

            _deviationValueText.text = _distanceHandler.OnValueChanged(deviation, "N1");
        }
        else
        {
            _deviationValueText.text = "-";
        }
    }

    /// <summary>
    /// Resets everything drawn for a club. The count is read before the loop because each Pop
    /// shrinks the stack.
    /// </summary>
    private void Clear()
    {
        _totalDistance = 0f;

        _line.active = false;
        _ellipse.Hide();

        _stopPositions.Clear();

        int count = _dotStack.Count;
        for (int i = 0; i < count; i++)
        {
            // 도트 반환
            _dotPool.ReturnObject(_dotStack.Pop());
        }
    }

    private Stack<ShotHistory> GetHistories(IVClubTypeEnum clubType)
    {
        if (_shotHistoryDic.TryGetValue(clubType, out Stack<ShotHistory> value))
        {
            return value;
        }

        // This empty stack is not stored in the dictionary, so pushing onto it records nothing.
        return new Stack<ShotHistory>();
    }

    /// <summary>
    /// Maps each world ball position with the same start and target reference used for the dots. It
    /// runs once when a history is created, and the result is kept in ballPositions.
    /// </summary>
    private List<Vector2> ConvertPoints(IVShotResult shotResult)
    {
        List<Vector2> ballPositions = new();

        for (int i = 0; i < shotResult.BallPostions.Count; i++)
        {
            ballPositions.Add(WorldToImagePos(shotResult.BallPostions[i], shotResult.StartPosition, shotResult.TargetPosition));
        }

        return ballPositions;
    }

    private void Show()
    {
        // Only alpha changes; the object stays active, so events keep updating the history while
        // it is hidden.
        _canvasGroup.alpha = 1;
    }

    private void Hide()
    {
        _canvasGroup.alpha = 0;
    }


    /// <summary>
    /// Pairs a parsed shot result with its trajectory, already converted to image coordinates.
    /// </summary>
    private class ShotHistory
    {
        public IVShotResult ShotResult { get; set; }
        public List<Vector2> ballPositions { get; set; }
    }
}
