/*
 * Plots one session's shots for one club on the distance chart. Set stores the session after
 * clearing. SetClub then places a pooled dot for each shot log of that club, highlights the first
 * log, and draws the enclosing ellipse when there are enough stops. SetLog moves the highlight
 * between dots, and Clear returns every dot to the pool.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class IVClubGroupingSessionUI : IVClubGrouping
{
    /// <summary>
    /// Lets SetLog find a log's dot to recolor; a log listed twice for one club makes Add throw.
    /// </summary>
    private readonly Dictionary<IVShotLog, Image> _dotDictionary = new Dictionary<IVShotLog, Image>();

    private IVSessionSO _sessionSO;
    private IVShotLog _log;
    private IVShotResult _shotResult;

    public void Set(IVSessionSO sessionSO)
    {
        Clear();

        _sessionSO = sessionSO;
    }

    public void SetClub(IVClubTypeEnum club)
    {
        Clear();

		// Without a session the chart stays cleared.
		if(_sessionSO == null)
		{
            return;
		}

        _currentClub = club;

        // A club with no entry is treated as an empty list: no dots, and the ellipse is hidden.
        if (!_sessionSO.ShotLogDictionary.TryGetValue(club, out List<IVShotLog> list))
        {
            list = new List<IVShotLog>();
        }

        for (int i = 0; i < list.Count; i++)
        {
            var go = _dotPool.GetObject();
            go.color = _normal;

            var shotResult = IVShotResult.FromJson(list[i].ShotResult);
            _shotResult = shotResult;

            go.rectTransform.anchoredPosition = WorldToImagePos(shotResult.StopPosition, shotResult.StartPosition, shotResult.TargetPosition);
            _dotDictionary.Add(list[i], go);

            _stopPositions.Add(go.rectTransform.anchoredPosition);
        }

        if (list.Count > 0)
        {
            SetLog(list[0]);
        }

        // Fewer than three stop positions hide the ellipse instead of drawing it.
        if(_stopPositions.Count >= 3)
        {
            _ellipse.DrawMinimumEnclosingEllipse(_stopPositions);
        }
		else
		{
            _ellipse.Hide();
		}
    }

    public void SetLog(IVShotLog log)
    {
        if (_log != null)
        {
            if (_dotDictionary.TryGetValue(_log, out Image prevGo))
            {
                prevGo.color = _normal;
            }
        }

        _log = log;
        _shotResult = IVShotResult.FromJson(log.ShotResult);

        if (_dotDictionary.TryGetValue(log, out Image go))
        {
            go.color = _highlight;
			// Moving the dot to the last sibling draws the highlighted dot above the others.
			go.transform.SetAsLastSibling();
        }
    }

    public virtual void Clear()
    {
        foreach (Image dot in _dotDictionary.Values)
        {
            _dotPool.ReturnObject(dot);
        }

        _dotDictionary.Clear();
        _stopPositions.Clear();

        // _ellipse is created in Awake, so Clear can run before that, through Set, without it.
        if (_ellipse != null)
        {
            _ellipse.Hide();
        }
    }
}
