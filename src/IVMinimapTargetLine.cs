/*
 * Draws the aim overlay on the minimap: a solid line from the ball to the intended landing point,
 * a dotted line on to the hole when the shot falls short, and distance and height labels.
 * UpdateTargetLine picks one of three layouts: putt, hole within club reach, or hole beyond it. It
 * computes the landing point from the aim angle and a distance, colors the line by an
 * out-of-bounds check, then calls UpdateDistanceText before drawing both lines. World XZ positions
 * go through the referenced minimap's map_phy2img, so the overlay lines up only when that
 * minimap's framing is current.
 */
using VeldaRix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Vectrosity;

public class IVMinimapTargetLine : MonoBehaviour
{
    [SerializeField]
    private IVMinimapBase _minimap;
    [SerializeField]
    private GameObject _maskObj;

    [SerializeField, Space]
    private Texture _lineTexture;
    [SerializeField]
    private Texture _dotTexture;

    [Header("Distance Text UI"),SerializeField, Space]
    private RectTransform _ballToIPTextRect;
    [SerializeField]
    private RectTransform _ipToHoleTextRect;
    [SerializeField]
    private TMP_Text _ballToIPText;
    [SerializeField]
    private TMP_Text _ballToIPHeightText;
    [SerializeField]
    private TMP_Text _ipToHoleText;
    [SerializeField]
    private RectTransform _heightUpDownRect;
    
    private VectorLine _ballToIPLine;
    private VectorLine _ipToHoleLine;
    private Color32 _lineColor = new Color32(255, 136, 0, 255); 
    private Color32 _red = new Color32(255, 55, 55, 255);
    
    private readonly Vector2 offset = new Vector2(0, -30);
    private void Awake()
    {
        if (_ballToIPLine == null)
        {
            // Created with two placeholder points so points2[0] and points2[1] can be assigned
            // directly on every update.
            _ballToIPLine = new VectorLine("Ball to IP Line", new System.Collections.Generic.List<Vector2>(new Vector2[2]), 3, LineType.Continuous, Joins.Weld);
            _ballToIPLine.SetMask(_maskObj.gameObject);
            _ballToIPLine.texture = _lineTexture;
            _ballToIPLine.rectTransform.localPosition = Vector3.zero;
            _ballToIPLine.rectTransform.anchoredPosition = Vector3.zero;
            _ballToIPLine.rectTransform.localRotation = Quaternion.identity;
            _ballToIPLine.rectTransform.localScale = Vector3.one;
        }
        if (_ipToHoleLine == null)
        {
            // A points-type line draws each entry as a 10-wide dot, so the list is refilled with
            // spaced dots on each update.
            _ipToHoleLine = new VectorLine("IP to Hole Line", new System.Collections.Generic.List<Vector2>(), 10, LineType.Points);
            _ipToHoleLine.SetMask(_maskObj.gameObject);
            _ipToHoleLine.texture = _dotTexture;
            _ipToHoleLine.rectTransform.localPosition = Vector3.zero;
            _ipToHoleLine.rectTransform.anchoredPosition = Vector3.zero;
            _ipToHoleLine.rectTransform.localRotation = Quaternion.identity;
            _ipToHoleLine.rectTransform.localScale = Vector3.one;
        }
    }

    public void UpdateTargetLine(IVPlayerInfoSO currentPlayer, float dir)
    {
        // Only holePos is initialized by this declaration; IPPos and ballPos are assigned below.
        Vector2 IPPos, ballPos, holePos = new Vector2(IVGameData.HolecupPosition.x, IVGameData.HolecupPosition.z);
        // Club reach comes from IVGameData.CurrentPlayer, not from the currentPlayer argument.
        float targetDistance = IVGameData.CurrentPlayer.currentClub.targetDistance;
        ballPos = new Vector2(currentPlayer.ball.transform.position.x, currentPlayer.ball.transform.position.z);

        // Putt layout: the line runs the full remaining distance along dir, and only the
        // IP-to-hole label is shown.
        if (currentPlayer.isPutt)
        {
            _ballToIPLine.points2[0] = Convert(ballPos);
            IPPos = GetIPPos(dir, currentPlayer.remainDistance, ballPos);
            _ballToIPLine.points2[1] = Convert(IPPos);
            _ipToHoleLine.active = false;
            _ballToIPTextRect.gameObject.SetActive(false);
            _ipToHoleTextRect.gameObject.SetActive(true);

            // Swapped so UpdateDistanceText treats the ball as the IP and the putt end point as
            // the hole. The ball-to-IP distance becomes 0, and the IP-to-hole label shows the putt
            // length at the end point.
            holePos = IPPos;
            IPPos = ballPos;
        }
        else if (currentPlayer.remainDistance <= targetDistance)
        {
            // Hole within reach: the line stops at the remaining distance along dir, which lands
            // on the hole only when dir points at it.
            _ballToIPLine.points2[0] = Convert(ballPos);
            IPPos = GetIPPos(dir, currentPlayer.remainDistance, ballPos);
            _ballToIPLine.points2[1] = Convert(IPPos);
            _ipToHoleLine.active = false;
            _ballToIPTextRect.gameObject.SetActive(true);
            _ipToHoleTextRect.gameObject.SetActive(false);
        }
        else
        {
            // Hole beyond reach: the solid line covers the club's target distance, and dots
            // continue from its end to the hole.
            _ballToIPLine.points2[0] = Convert(ballPos);
            IPPos = GetIPPos(dir, targetDistance, ballPos);
            _ballToIPLine.points2[1] = Convert(IPPos);
            _ipToHoleLine.points2.Clear();

            var start = _ballToIPLine.points2[1];
	        var end = Convert(holePos);
	        var dis = Vector2.Distance(start, end);
	        // Truncated to whole 10-unit steps in UI space, and the loop adds dis + 1 dots.
	        // Example: a 47-unit gap gives dis 4 and dots at 0, 10, 20, 30 and 40, so the last dot
	        // falls short of the hole.
	        dis = (int)(dis / 10);

	        var dir2 = (end - start).normalized;
	        for(int i = 0; i <= dis; i++)
	        {
		        var pos = start + dir2 * i * 10f;
		        _ipToHoleLine.points2.Add(pos);
	        }

            _ipToHoleLine.active = true;
            _ballToIPTextRect.gameObject.SetActive(true);
            _ipToHoleTextRect.gameObject.SetActive(true);
        }

        // After the putt swap holePos holds the putt end point, so the OB check is always made at
        // the aim end of the solid line.
        Vector2 aimPos = currentPlayer.isPutt ? holePos : IPPos;
        if(IVFieldChecker.IsOB(new Vector3(aimPos.x, IVGlobalConstants.RayHeight, aimPos.y)))
            _ballToIPLine.color = Color.red;
        else
            _ballToIPLine.color = _lineColor;

        UpdateDistanceText(currentPlayer, ballPos, holePos, IPPos);

        _ballToIPLine.Draw();
        _ipToHoleLine.Draw();
    }

    public void UpdateDistanceText(IVPlayerInfoSO currentPlayer, Vector2 ballPos, Vector2 holecupPos, Vector2 ipPos)
    {
        float height = currentPlayer.ball.transform.position.y;
        Vector2 landPos = currentPlayer.isPutt ? holecupPos : ipPos;

        float ipPosY = ipPos.y;
        // ipPosY starts as ipPos.y and becomes the field height plus ball radius only if the
        // callback has run by the time GetFieldMask returns. differenceHeight then uses whichever
        // value it holds.
        IVFieldChecker.GetFieldMask(new Vector3(landPos.x, height + IVGlobalConstants.RayHeight, landPos.y), (fieldHeight) =>
        {
	        ipPosY = fieldHeight + IVGlobalConstants.IV_BALL_RADIUS;
        });
        
        float differenceHeight = ipPosY - height;
        
        float yardage = Vector2.Distance(ballPos, ipPos);
        if (IVGameSettingManager.DistanceUnit == DistanceUnitOption.Meter)
        {
            _ballToIPText.text = yardage.ToString("N1") + "m";
        }
        else
        {
            yardage = IVUtil.MeterToYard(yardage);
            _ballToIPText.text = yardage.ToString("N1") + "yd";
        }
        // The label sits 30 units below the IP point, then is clamped into x -20..150 and y
        // 0..450.
        _ballToIPTextRect.anchoredPosition = Convert(ipPos) + offset;
        _ballToIPTextRect.anchoredPosition = new Vector2(
            Mathf.Clamp(_ballToIPTextRect.anchoredPosition.x, -20, 150),
            Mathf.Clamp(_ballToIPTextRect.anchoredPosition.y, 0, 450));

        // When the landing point is out of bounds, the height label and arrow keep their previous
        // values.
        if (!IVFieldChecker.IsOB(new Vector3(landPos.x, 100, landPos.y)))
        {
            if (IVGameSettingManager.DistanceUnit == DistanceUnitOption.Meter)
            {
                _ballToIPHeightText.text = Mathf.Abs(differenceHeight).ToString("N1") + "m";
            }
            else if (IVGameSettingManager.DistanceUnit == DistanceUnitOption.YardFeet
                && IVGameData.CurrentPlayer.isPutt)
            {
                // Feet and inches are used only for putts in YardFeet mode; full shots in that
                // mode fall through to yards.
                _ballToIPHeightText.text = IVUtil.FeetToInchUnit(IVUtil.MeterToFeet(Mathf.Abs(differenceHeight)));
            }
            else
            {
                _ballToIPHeightText.text = Mathf.Abs(IVUtil.MeterToYard(differenceHeight)).ToString("N1") + "yd";
            }

            // A zero difference counts as uphill: red, with the arrow flipped by a y scale of -1.
            // Lower landing points get blue with a scale of 1.
            if (differenceHeight >= 0)
            {
                _heightUpDownRect.GetComponent<Image>().color = _red;
                _heightUpDownRect.localScale = new Vector3(
                    _heightUpDownRect.transform.localScale.x,
                    -1f,
                    _heightUpDownRect.transform.localScale.z);
            }
            else
            {
                _heightUpDownRect.GetComponent<Image>().color = Color.blue;
                _heightUpDownRect.localScale = new Vector3(
                    _heightUpDownRect.transform.localScale.x,
                    1f,
                    _heightUpDownRect.transform.localScale.z);
            }
        }

        float yardage2 = Vector2.Distance(ipPos, holecupPos);
        // Putts show two decimals, other shots one.
        string decimalValue = IVGameData.CurrentPlayer.isPutt ? "N2" : "N1";
        // The 10 threshold is checked in meters before any unit conversion; full shots ending
        // closer than that hide the label.
        if (currentPlayer.isPutt || yardage2 > 10)
        {
            if (IVGameSettingManager.DistanceUnit == DistanceUnitOption.Meter)
            {
                _ipToHoleText.text = yardage2.ToString(decimalValue) + "m";
            }
            else if (IVGameSettingManager.DistanceUnit == DistanceUnitOption.YardFeet
                && IVGameData.CurrentPlayer.isPutt)
            {
                _ipToHoleText.text = IVUtil.FeetToInchUnit(IVUtil.MeterToFeet(yardage2));
            }
            else
            {
                yardage2 = IVUtil.MeterToYard(yardage2);
                _ipToHoleText.text = yardage2.ToString(decimalValue) + "yd";
            }
            _ipToHoleTextRect.anchoredPosition = Convert(holecupPos) + Vector2.down * 15;
            _ipToHoleTextRect.anchoredPosition = new Vector2(
                Mathf.Clamp(_ipToHoleTextRect.anchoredPosition.x, -20, 150),
                Mathf.Clamp(_ipToHoleTextRect.anchoredPosition.y, 0, 450));
        }
        else
            _ipToHoleTextRect.gameObject.SetActive(false);
    }

    private Vector2 Convert(Vector2 point)
    {
        // Same transform as IVMinimapOBLine.Convert: add 128/256, then clamp to x -5..261 and y
        // -5..517.
        Vector2 uiVector = _minimap.map_phy2img(point);
        uiVector.x += 128;
        uiVector.y += 256;
        uiVector.x = Mathf.Clamp(uiVector.x, -5, 261);
        uiVector.y = Mathf.Clamp(uiVector.y, -5, 517);
        return uiVector;
    }

    private Vector2 GetIPPos(float dir, float clubDistance, Vector2 ballPos)
    {
        // dir is in degrees clockwise from +z toward +x, with the Vector2's y holding world z.
        // Distance 100 at dir 0 gives ball + (0, 100), and at dir 90 gives ball + (100, 0).
        float x = Mathf.Sin(dir * Mathf.Deg2Rad) * (clubDistance);
        float y = Mathf.Cos(dir * Mathf.Deg2Rad) * (clubDistance);
        return new Vector2(ballPos.x + x, ballPos.y + y);
    }
}
