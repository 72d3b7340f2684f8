/*
 * Draws a golf-shot data panel in two frames. The top view shows direction, side spin, club path
 * and face angle, and the side view shows launch angle, back spin, attack angle and dynamic loft;
 * each value rotates a line image, fills a sector image and places a text label. A club-data
 * listener on dynamic loft triggers DrawSwingData, which reads the shot and club data and draws
 * all eight values, passing zero and hiding the label for any that are invalid. The frame structs
 * call back into this component for shared helpers: DrawIndicator draws one red Vectrosity arc per
 * value, DrawSector sizes the wedge, and RepositionSpinInfo rotates the ball's stored position.
 * Both frames must be initialised in Awake before any reset or draw, because those steps read the
 * positions captured there.
 */
#define IV_DEBUG_ON

using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Vectrosity;

/// <summary>
/// The club sprites are swapped separately from the drawing, on scene load, data-mode switch and
/// shot, and only when the club type or handedness differs from the last one seen.
/// </summary>
public class IVDrivingRangesDataModeSystem : MonoBehaviour
{
    /// <summary>
    /// Holds the top-view UI references plus positions captured at Init. It is a struct kept in a
    /// non-readonly field, so calls on that field update the stored copy and the captured positions
    /// persist between calls.
    /// </summary>
    [Serializable]
    private struct TopViewFrame
    {
        public GameObject Self;

        [Space]
        public Transform Ball;
        public Transform AxisX;
        public Transform AxisY;
        public Image TopViewDriver;

        [Space]
        public Transform SideSpinInfo;
        public TextMeshProUGUI SideSpinTitle;
        public TextMeshProUGUI SideSpinValue;
        public Image SideSpinArrow;

        [Space]
        public Transform DirectionInfo;
        public TextMeshProUGUI DirectionTitle;
        public TextMeshProUGUI DirectionValue;
        public Image DirectionLine;
        public Transform DirectionVirtualLine;
        public Image DirectionSector;
        public Transform OfflineInfo;

        [Space]
        public Transform InToOutInfo;
        public TextMeshProUGUI InToOutTitle;
        public TextMeshProUGUI InToOutValue;
        public Image InToOutLine;
        public Image InToOutSector;

        [Space]
        public Transform FaceOpenedInfo;
        public TextMeshProUGUI FaceOpenedTitle;
        public TextMeshProUGUI FaceOpenedValue;
        public Image FaceOpenedLine;
        public Image FaceOpenedSector;

        [Space]
        public Vector2 indicatorAnchoredPosition;

        /// <summary>
        /// Back-reference set in Init; the draw methods need it for the shared arc, sector and
        /// rotation helpers.
        /// </summary>
        public IVDrivingRangesDataModeSystem _system;

        /// <summary>
        /// Positions captured once in Init so UIReset can restore the layout set up in the scene.
        /// </summary>
        private Vector3 _orgBallPos;
        private Vector2 _orgOfflinePos;

        private Vector2 _orgSideSpinPos;
        private Vector2 _orgInToOutPos;
        private Vector2 _orgFaceOpenedPos;

        /// <summary>
        /// Directions below -50 degrees shrink the virtual-line rate in DrawDirection and move the
        /// side-spin label beside the ball instead of above it.
        /// </summary>
        private const float OUT_DIRECTION = -50f;
        
        /// <summary>
        /// Must run before UIReset or any Draw call, since those restore or offset from the values
        /// stored here.
        /// </summary>
        public void Init(IVDrivingRangesDataModeSystem system)
        {
            _system = system;
            
            // Only x is kept and y is forced to 0, so rotating this point by an angle θ gives an x
            // of x·cosθ.
            _orgBallPos = new Vector3(Ball.transform.localPosition.x, 0f);
            _orgOfflinePos = OfflineInfo.GetComponent<RectTransform>().anchoredPosition;
            _orgSideSpinPos = SideSpinInfo.GetComponent<RectTransform>().anchoredPosition;
            _orgInToOutPos = InToOutInfo.GetComponent<RectTransform>().anchoredPosition;
            _orgFaceOpenedPos = FaceOpenedInfo.GetComponent<RectTransform>().anchoredPosition;
        }

        public void UIReset()
        {
            SideSpinInfo.localRotation = Quaternion.Euler(Vector3.zero);
            SideSpinInfo.GetComponent<RectTransform>().anchoredPosition = _orgSideSpinPos;
            // Scale x of 2 paired with -ArrowAngle matches the positive-spin branch of
            // DrawSideSpin, so a reset arrow looks like a fresh left-spin arrow.
            SideSpinArrow.transform.localScale = new Vector3(2f, 2f, 0f);
            SideSpinArrow.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -ArrowAngle));
            SideSpinValue.text = Keyword.ZeroString;

            DirectionLine.transform.localRotation = Quaternion.Euler(Vector3.zero);
            DirectionVirtualLine.localRotation = Quaternion.Euler(Vector3.zero);
            DirectionInfo.localRotation = Quaternion.Euler(Vector3.zero);
            DirectionValue.text = Keyword.ZeroString;
            DirectionSector.fillAmount = 0f;

            InToOutInfo.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
            InToOutInfo.GetComponent<RectTransform>().anchoredPosition = _orgInToOutPos;
            InToOutValue.text = Keyword.ZeroString;
            InToOutLine.transform.localRotation = Quaternion.Euler(Vector3.zero);
            InToOutSector.fillAmount = 0f;

            // Restores the face label through the same handedness rule DrawFaceOpened uses, rather
            // than always to the captured position.
            SetFaceOpenedInfoPosition();
            FaceOpenedValue.text = Keyword.ZeroString;
            // 90 degrees is the rotation DrawFaceOpened gives a right-handed player at zero face
            // angle (90 − 0).
            FaceOpenedLine.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
            FaceOpenedSector.fillAmount = 0f;
        }

        /// <summary>
        /// Positive side spin is labelled L and negative R. The arrow is mirrored through the sign
        /// of its x scale, and the label is then moved onto the ball's current world position and
        /// offset from it.
        /// </summary>
        public void DrawSideSpin(float sideSpin, float direction)
        {
            var arrow = SideSpinArrow.GetComponent<RectTransform>();

            // At zero there is no L/R prefix and the arrow scale is left as the previous call set
            // it.
            if (Mathf.Approximately(0f, sideSpin))
            {
                SideSpinValue.text = $"<size={SpinFontSize}>{Mathf.Abs(sideSpin):F0}</size> rpm";
            }
            else if (sideSpin > 0f)
            {
                SideSpinValue.text = $"<size={SpinFontSize}>L{Mathf.Abs(sideSpin):F0}</size> rpm";
                arrow.localScale = new Vector3(2f, arrow.localScale.y, arrow.localScale.z);
            }
            else
            {
                SideSpinValue.text = $"<size={SpinFontSize}>R{Mathf.Abs(sideSpin):F0}</size> rpm";
                arrow.localScale = new Vector3(-2f, arrow.localScale.y, arrow.localScale.z);
            }
            
            arrow.anchoredPosition = new Vector2(0, 0);
            // The rotation follows the scale just chosen: scale 2 gives z −58, and the mirrored
            // scale −2 gives z +58. The exact float compare works because only ±2 is ever assigned
            // to this scale in the shown code.
            if (arrow.localScale.x == 2)
            {
                arrow.eulerAngles = new Vector3(0,0,-ArrowAngle);
            }
            else if (arrow.localScale.x == -2)
            {
                arrow.eulerAngles = new Vector3(0,0,ArrowAngle);
            }

            // The ball position depends on DrawDirection having already moved the ball, which is
            // why DrawSwingData draws direction before side spin.
            var ballPos = (Vector2) Ball.transform.position;
            var sideSpinInfoRect = SideSpinInfo.GetComponent<RectTransform>();

            // The world position is set and then read back as a local position, so the offsets
            // below are in the label parent's local units.
            SideSpinInfo.transform.position = new Vector3(ballPos.x, ballPos.y, 0f);
            var repositionPos = SideSpinInfo.transform.localPosition;

            // Sharply negative directions push the label right by half its width. Otherwise it is
            // raised by 0.75 of its height plus the arrow's width.
            if ((direction < OUT_DIRECTION))
            {
                SideSpinInfo.transform.localPosition = new Vector3(repositionPos.x + sideSpinInfoRect.sizeDelta.x / 2f,
                    repositionPos.y);
            }
            else
            {
                SideSpinInfo.transform.localPosition = new Vector3(repositionPos.x,
                    repositionPos.y + sideSpinInfoRect.sizeDelta.y * 0.75f + arrow.sizeDelta.x, 0f);
            }
        }

        /// <summary>
        /// Rotates the direction line by the full angle, and the virtual line and label by only a
        /// fraction of it. It then places the offline label, shifts the ball, and draws the arc and
        /// sector.
        /// </summary>
        public void DrawDirection(float direction)
        {
            // The fraction keeps the label near the middle of the angle: direction 20 turns it 10
            // degrees, and direction −60 (below −50) turns it −18 degrees.
            var rate = 0.5f;
            if (direction < OUT_DIRECTION)
            {
                rate = 0.3f;
            }

            if (Mathf.Approximately(0f, direction))
            {
                DirectionValue.text = $"<size=23>{0f:F1}{IVUtil.GetAngleSymbol()}</size>";
            }
            else
            {
                // Positive direction is shown with the localized right prefix, negative with left,
                // and the number itself is always unsigned.
                DirectionValue.text = $"<size=23>{(direction > 0 ? Keyword.R : Keyword.L)}{Mathf.Abs(direction):F1}{IVUtil.GetAngleSymbol()}</size>";
            }

            var offlineInfoRect = OfflineInfo.GetComponent<RectTransform>();

            var pos = _orgOfflinePos;

            // The projected length is cos(|direction·rate|) × the line length. The label moves by
            // half the gap between half the X axis and that length. With an axis of 400, a line of
            // 200 and direction 40 (rate 0.5), cos 20° ≈ 0.94 gives 188, so x shifts by (200 −
            // 188)/2 = 6.
            var cos = Mathf.Cos(Mathf.Deg2Rad * Mathf.Abs(direction * rate)) *
                      DirectionLine.GetComponent<RectTransform>().sizeDelta.x;
            pos.x += ((AxisX.GetComponent<RectTransform>().sizeDelta.x / 2f) - cos) / 2;
            // For positive directions the stored original y is negated, so the label sits mirrored
            // across the axis from its negative-direction place.
            if (direction > 0f)
            {
                pos.y = pos.y * -1;
            }

            offlineInfoRect.anchoredPosition = pos;

            var lineTrans = DirectionLine.transform;
            var d = DirectionInfo.GetComponent<RectTransform>();

            // Positive direction turns the real line by −direction. The virtual line turns by the
            // scaled −direction·rate, and the label's local rotation gets the opposite sign,
            // +direction·rate.
            lineTrans.rotation = Quaternion.Euler(new Vector3(0f, 0f, -direction));
            DirectionVirtualLine.rotation = Quaternion.Euler(new Vector3(0f, 0f, -direction * rate));
            d.localRotation = Quaternion.Euler(new Vector3(0f, 0f, +direction * rate));


            var angle = Mathf.Abs(direction);
            // The ball's x becomes x + 1.414·(x − x·cos|direction|). With x = 100 and direction
            // 30, the rotated x is 86.6, so the ball goes to about 118.9. Because the absolute
            // angle is used, left and right move the ball the same way.
            var repositionPos = _system.RepositionSpinInfo(_orgBallPos, angle);
            var ballRect = Ball.GetComponent<RectTransform>();
            ballRect.localPosition = new Vector3(_orgBallPos.x + (_orgBallPos.x - repositionPos.x) * 1.414f,
                ballRect.localPosition.y, ballRect.localPosition.z);

            // Base point 90 with none set means a zero direction draws only a 0.01-degree sliver
            // instead of the remain-length stub.
            _system.DrawIndicator(VectorKind.Direction, direction, 90f, indicatorAnchoredPosition, true);

            // Positive values keep the wedge at 90 degrees. Negative values turn it by |direction|
            // more, so the same fill lands on the other side of the base line.
            _system.DrawSector(direction, DirectionSector,
                Quaternion.Euler(direction > 0 ? new Vector3(0f, 0f, 90f) : new Vector3(0f, 0f, 90f + Mathf.Abs(direction))));
        }

        /// <summary>
        /// The title meaning depends on handedness: a positive path reads in-to-out for a
        /// right-handed player and out-to-in for a left-handed one. The label is then pinned at a
        /// fixed x and a y equal to the raw angle.
        /// </summary>
        public void DrawInToOut(float inToOut, float lineLength)
        {
            if (Mathf.Approximately(0f, inToOut))
            {
                InToOutTitle.text = Keyword.ZeroString;
            }
            else
            {
                if (IVGameData.CurrentPlayer.handed == HandedOption.Right)
                {
                    // The ?? fallback puts the empty string in the title if the localized lookup
                    // yields null.
                    InToOutTitle.text = (inToOut > 0f
                        ? Keyword.InToOut
                        : Keyword.OutToIn) ?? Keyword.ZeroString;
                }
                else
                {
                    InToOutTitle.text = (inToOut > 0f
                        ? Keyword.OutToIn
                        : Keyword.InToOut) ?? Keyword.ZeroString;
                }
            }

            // The value is always unsigned; the title carries the direction of the path.
            InToOutValue.text = $"<size={DataModeFontSize}>{Mathf.Abs(inToOut):F1}{IVUtil.GetAngleSymbol()}</size>";

            var lineTrans = InToOutLine.transform;
            var pivot = InToOutInfo.GetComponent<RectTransform>();

            lineTrans.rotation = Quaternion.Euler(new Vector3(0f, 0f, -inToOut));

            // Zero and positive paths share a bottom-left pivot, while negative paths pivot at the
            // top-left. All three branches centre both texts.
            if (Mathf.Approximately(0f, inToOut))
            {
                pivot.pivot = new Vector2(0f, 0f);
                InToOutValue.alignment = TextAlignmentOptions.Center;
                InToOutTitle.alignment = TextAlignmentOptions.Center;
            }
            else if (inToOut > 0f)
            {
                pivot.pivot = new Vector2(0f, 0f);
                InToOutValue.alignment = TextAlignmentOptions.Center;
                InToOutTitle.alignment = TextAlignmentOptions.Center;
            }
            else if (inToOut < 0f)
            {
                pivot.pivot = new Vector2(0f, 1f);
                InToOutValue.alignment = TextAlignmentOptions.Center;
                InToOutTitle.alignment = TextAlignmentOptions.Center;
            }

            // x is fixed at −1.5 line lengths and y uses the angle directly as a unit offset, so a
            // path of 5 degrees puts the label 5 units up.
            pivot.anchoredPosition = new Vector2(-lineLength * 1.5f, inToOut);

            // With none left false, a zero path still draws the short remain-length arc from 270
            // degrees.
            _system.DrawIndicator(VectorKind.IntoOut, inToOut, 270f, indicatorAnchoredPosition);

            _system.DrawSector(inToOut, InToOutSector,
                Quaternion.Euler(inToOut > 0 ? new Vector3(0f, 0f, -90f) : new Vector3(0f, 0f, -90f + Mathf.Abs(inToOut))));
        }

        /// <summary>
        /// Face angle is labelled open or closed by sign and handedness, like DrawInToOut. The
        /// line, arc base and sector are all flipped for left-handed players.
        /// </summary>
        public void DrawFaceOpened(float faceOpened)
        {
            if (Mathf.Approximately(0f, faceOpened))
            {
                FaceOpenedTitle.text = Keyword.ZeroString;
            }
            else
            {
                if (IVGameData.CurrentPlayer.handed == HandedOption.Right)
                {
                    FaceOpenedTitle.text = (faceOpened > 0f
                        ? Keyword.FaceOpened
                        : Keyword.FaceClosed) ?? Keyword.ZeroString;
                }
                else
                {
                    FaceOpenedTitle.text = (faceOpened > 0f
                        ? Keyword.FaceClosed
                        : Keyword.FaceOpened) ?? Keyword.ZeroString;
                }
            }

            FaceOpenedValue.text = $"<size={DataModeFontSize}>{Mathf.Abs(faceOpened):F1} {IVUtil.GetAngleSymbol()}</size>";

            var lineTrans = FaceOpenedLine.GetComponent<RectTransform>();

            // The 180-degree turn about x and y mirrors the line for left-handed players, while
            // the z angle 90 − faceOpened stays the same.
            var rotation =
                IVGameData.CurrentPlayer.handed == HandedOption.Right ? 0f : 180f;

            lineTrans.rotation = Quaternion.Euler(new Vector3(rotation, rotation, 90f - faceOpened));

            SetFaceOpenedInfoPosition();

            // The arc starts from 181 degrees for right-handed players and from 1 degree for
            // left-handed ones.
            var indicatorRotation = IVGameData.CurrentPlayer.handed == HandedOption.Right ? 180f : 0f;
            _system.DrawIndicator(VectorKind.FaceOpened, faceOpened, indicatorRotation + 1f, indicatorAnchoredPosition);

            var faceOpenedInfoRotation = IVGameData.CurrentPlayer.handed == HandedOption.Right ? 0f : 180f;
            _system.DrawSector(faceOpened, FaceOpenedSector,
                Quaternion.Euler(faceOpened > 0
                    ? new Vector3(faceOpenedInfoRotation, faceOpenedInfoRotation, 0f)
                    : new Vector3(faceOpenedInfoRotation, faceOpenedInfoRotation, Mathf.Abs(faceOpened))));
        }

        /// <summary>
        /// Right-handed players get the captured position. Left-handed players get it raised by the
        /// Y axis height plus twice the label height minus 25.
        /// </summary>
        private void SetFaceOpenedInfoPosition()
        {
            var faceOpenedInfoRect = FaceOpenedInfo.GetComponent<RectTransform>();

            if (IVGameData.CurrentPlayer.handed == HandedOption.Right)
            {
                faceOpenedInfoRect.anchoredPosition = _orgFaceOpenedPos;
            }
            else
            {
                faceOpenedInfoRect.anchoredPosition = _orgFaceOpenedPos + new Vector2(
                    0f,
                    AxisY.GetComponent<RectTransform>().sizeDelta.y + faceOpenedInfoRect.sizeDelta.y * 2f - 25f);
            }
        }
    }

    /// <summary>
    /// Holds the side-view UI references and captured positions, mirroring TopViewFrame with launch
    /// angle in place of direction and attack angle in place of path.
    /// </summary>
    [Serializable]
    private struct SideViewFrame
    {
        public GameObject Self;

        [Space]
        public Transform Ball;
        public Transform AxisX;
        public Transform AxisY;
        public Image SideViewDriver;

        [Space]
        public Transform BackSpinInfo;
        public TextMeshProUGUI BackSpinTitle;
        public TextMeshProUGUI BackSpinValue;
        public Image BackSpinArrow;

        [Space]
        public Transform AngleInfo;
        public TextMeshProUGUI AngleTitle;
        public TextMeshProUGUI AngleValue;
        public Image AngleLine;
        public Transform AngleVirtualLine;
        public Image AngleSector;

        [Space]
        public Transform DescendingInfo;
        public TextMeshProUGUI DescendingTitle;
        public TextMeshProUGUI DescendingValue;
        public Image DescendingLine;
        public Image DescendingSector;

        [Space]
        public Transform DynamicLoftInfo;
        public TextMeshProUGUI DynamicLoftTitle;
        public TextMeshProUGUI DynamicLoftValue;
        public Image DynamicLoftLine;
        public Image DynamicLoftSector;

        [Space]
        public Vector2 indicatorAnchoredPosition;

        /// <summary>
        /// Set in Init; used for the same shared arc, sector and rotation helpers as in the top
        /// view.
        /// </summary>
        private IVDrivingRangesDataModeSystem _system;

        private Vector3 _orgBallPos;
        private Vector2 _orgAnglePos;

        private Vector2 _orgBackSpinPos;
        private Vector2 _orgDecsendingPos;
        private Vector2 _orgDynamicLoftPos;

        /// <summary>
        /// Launch angles above 40 degrees shrink the label rate in DrawAngle and move the back-spin
        /// label beside the ball.
        /// </summary>
        private const float OUT_ANGLE = 40f;
        
        public void Init(IVDrivingRangesDataModeSystem system)
        {
            _system = system;

            // Only x is kept, as in the top view, so the shared rotation gives x·cosθ.
            _orgBallPos = new Vector3(Ball.transform.localPosition.x, 0f);

            _orgAnglePos = AngleInfo.GetComponent<RectTransform>().anchoredPosition;
            _orgBackSpinPos = BackSpinInfo.GetComponent<RectTransform>().anchoredPosition;
            _orgDecsendingPos = DescendingInfo.GetComponent<RectTransform>().anchoredPosition;
            _orgDynamicLoftPos = DynamicLoftInfo.GetComponent<RectTransform>().anchoredPosition;
        }

        public void UIReset()
        {
            AngleLine.transform.localRotation = Quaternion.Euler(Vector3.zero);
            AngleVirtualLine.localRotation = Quaternion.Euler(Vector3.zero);
            AngleInfo.GetComponent<RectTransform>().anchoredPosition = _orgAnglePos;
            AngleInfo.localRotation = Quaternion.Euler(Vector3.zero);
            AngleValue.text = Keyword.ZeroString;
            AngleSector.fillAmount = 0f;

            BackSpinInfo.localRotation = Quaternion.Euler(Vector3.zero);
            BackSpinInfo.GetComponent<RectTransform>().anchoredPosition = _orgBackSpinPos;
            BackSpinValue.text = Keyword.ZeroString;
            BackSpinArrow.transform.localScale = new Vector3(2f, 2f, 0f);
            BackSpinArrow.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -ArrowAngle));
            // The title is restored to back spin because DrawBackSpin may have switched it to top
            // spin.
            BackSpinTitle.text = Keyword.BackSpin;

            DescendingInfo.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
            DescendingInfo.transform.localRotation = Quaternion.Euler(Vector3.zero);
            DescendingInfo.GetComponent<RectTransform>().anchoredPosition = _orgDecsendingPos;
            DescendingValue.text = Keyword.ZeroString;
            DescendingLine.transform.localRotation = Quaternion.Euler(Vector3.zero);
            DescendingSector.GetComponent<Image>().fillAmount = 0f;
            DescendingTitle.text = Keyword.Descending;

            DynamicLoftInfo.GetComponent<RectTransform>().anchoredPosition = _orgDynamicLoftPos;
            DynamicLoftValue.text = Keyword.ZeroString;
            // −90 degrees is the rotation DrawDynamicLoft gives at zero loft.
            DynamicLoftLine.transform.localRotation = Quaternion.Euler(0f, 0f, -90f);
            DynamicLoftSector.GetComponent<Image>().fillAmount = 0f;
        }

        /// <summary>
        /// Positive spin is labelled back spin with the arrow at scale 2. Zero and negative fall to
        /// the else branch and are labelled top spin with the arrow mirrored. The printed number is
        /// always unsigned.
        /// </summary>
        public void DrawBackSpin(float backSpin, float angle)
        {
            var arrow = BackSpinArrow.GetComponent<RectTransform>();

            if (backSpin > 0)
            {
                BackSpinTitle.text = Keyword.BackSpin;
                arrow.localScale = new Vector3(2f, arrow.localScale.y, arrow.localScale.z);
            }
            else
            {
                BackSpinTitle.text = Keyword.TopSpin;
                arrow.localScale = new Vector3(-2f, arrow.localScale.y, arrow.localScale.z);
            }

            BackSpinValue.text = $"<size={SpinFontSize}>{Mathf.Abs(backSpin):F0}</size> rpm";
            
            arrow.anchoredPosition = new Vector2(0, 0);
            // Same scale-to-rotation pairing as the side-spin arrow: scale 2 gives −58 degrees and
            // −2 gives +58.
            if (arrow.localScale.x == 2)
            {
                arrow.eulerAngles = new Vector3(0,0,-ArrowAngle);
            }
            else if (arrow.localScale.x == -2)
            {
                arrow.eulerAngles = new Vector3(0,0,ArrowAngle);
            }

            // The ball has already been moved by DrawAngle, which DrawSwingData calls before this
            // method.
            var ballPos = (Vector2) Ball.transform.position;
            var backSpinInfoRect = BackSpinInfo.GetComponent<RectTransform>();

            BackSpinInfo.transform.position = new Vector3(ballPos.x, ballPos.y, 0f);
            var repositionPos = BackSpinInfo.transform.localPosition;

            // Above 40 degrees the label shifts right by half its width. Otherwise it rises by
            // half its height plus the arrow width, less than the 0.75 factor the top view uses.
            if (angle > OUT_ANGLE)
            {
                BackSpinInfo.transform.localPosition = new Vector3(repositionPos.x + backSpinInfoRect.sizeDelta.x / 2f,
                    repositionPos.y);
            }
            else
            {
                BackSpinInfo.transform.localPosition = new Vector3(repositionPos.x,
                    repositionPos.y + backSpinInfoRect.sizeDelta.y / 2f + arrow.sizeDelta.x, 0f);
            }
        }

        /// <summary>
        /// Unlike direction, the launch angle turns the line by +value. The label turns by
        /// −value·rate, so 30 degrees gives −15 and 50 degrees gives −15 as well (rate 0.3).
        /// </summary>
        public void DrawAngle(float value)
        {
            var rate = 0.5f;
            if (value > OUT_ANGLE)
            {
                rate = 0.3f;
            }
            AngleValue.text = $"<size= 23 > {Mathf.Abs(value):F1} {IVUtil.GetAngleSymbol()} </size>";

            var lineTrans = AngleLine.transform;
            var d = AngleInfo.GetComponent<RectTransform>();
            
            lineTrans.rotation = Quaternion.Euler(new Vector3(0f, 0f, value));
            AngleVirtualLine.rotation = Quaternion.Euler(new Vector3(0f, 0f, value * rate ));
            d.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -value * rate));

            var angle = Mathf.Abs(value);
            // Same ball shift as DrawDirection: x + 1.414·(x − x·cos|value|).
            var reposition = _system.RepositionSpinInfo(_orgBallPos, angle);
            var ballRect = Ball.GetComponent<RectTransform>();
            ballRect.localPosition = new Vector3(_orgBallPos.x + (_orgBallPos.x - reposition.x) * 1.414f,
                ballRect.localPosition.y, ballRect.localPosition.z);

            // With reverse set, a positive angle draws the arc ending at 90 degrees instead of
            // starting there. A zero angle still draws the remain-length stub.
            _system.DrawIndicator(VectorKind.Angle, value, 90f, indicatorAnchoredPosition, none:false, true);

            // Positive angles turn the wedge to 90 + value; zero and negative angles keep it at
            // 90.
            _system.DrawSector(value, AngleSector,
                Quaternion.Euler(value > 0 ? new Vector3(0, 0, 90f + Mathf.Abs(value)) : new Vector3(0, 0, 90)));
        }

        /// <summary>
        /// A negative attack angle is labelled descending and a positive one ascending. The line
        /// turns by the signed value, and the label's y is the negated angle.
        /// </summary>
        public void DrawDescending(float descending, float lineLength)
        {
            if (Mathf.Approximately(0f, descending))
            {
                DescendingTitle.text = Keyword.ZeroString;
            }
            else
            {
                DescendingTitle.text = descending < 0f
                    ? Keyword.Descending
                    : Keyword.Ascending;
            }

            DescendingValue.text = $"<size=23>{Mathf.Abs(descending):F1}{IVUtil.GetAngleSymbol()}</size>";

            var lineTrans = DescendingLine.transform;
            var pivot = DescendingInfo.GetComponent<RectTransform>();
            
            lineTrans.rotation = Quaternion.Euler(new Vector3(0f, 0f, descending));

            if (Mathf.Approximately(0f, descending))
            {
                pivot.pivot = new Vector2(0f, 0f);
            }
            else if (descending > 0f)
            {
                // Positive (ascending) values pivot the label at its top-left; zero and descending
                // values pivot at the bottom-left.
                pivot.pivot = new Vector2(0f, 1f);
            }
            else if (descending < 0f)
            {
                pivot.pivot = new Vector2(0f, 0f);
            }

            // y is the negated angle, so a descending −4 places the label 4 units up.
            pivot.anchoredPosition = new Vector2(-lineLength * 1.5f, -descending);

            // The arc is given the negated angle, so a descending value runs from 270 degrees the
            // way a positive value would.
            _system.DrawIndicator(VectorKind.Descending, -descending, 270f, indicatorAnchoredPosition);

            // The branch tests the negated value to match the arc: descending keeps −90, and
            // ascending turns the wedge by the angle's size.
            _system.DrawSector(descending, DescendingSector,
                Quaternion.Euler(-descending > 0
                    ? new Vector3(0f, 0f, -90f)
                    : new Vector3(0f, 0f, -90f + Mathf.Abs(descending))));
        }

        /// <summary>
        /// Dynamic loft has no title. The line rests at −90 degrees and turns by +loft, so 15
        /// degrees of loft gives −75.
        /// </summary>
        public void DrawDynamicLoft(float dynamicLoft)
        {
            DynamicLoftValue.text = $"<size=23>{Mathf.Abs(dynamicLoft):F1}{IVUtil.GetAngleSymbol()}</size>";

            DynamicLoftLine.transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, -90f + dynamicLoft));
            
            // Base point 360 with reverse set: positive loft draws the arc ending at 360 instead
            // of starting there.
            _system.DrawIndicator(VectorKind.DynamicLoft, dynamicLoft, 360f, indicatorAnchoredPosition, none:false, reverse:true);

            _system.DrawSector(dynamicLoft, DynamicLoftSector,
                Quaternion.Euler(dynamicLoft > 0 ? new Vector3(0f, 0f, 180f + dynamicLoft) : new Vector3(0f, 0f, 180f)));
        }
    }

    /// <summary>
    /// Each property calls the localization manager on every read, so labels follow the current
    /// language without caching.
    /// </summary>
    private static class Keyword
    {
        public const string ZeroString = "";
        public static string Ascending => IVLocalizationManager.Localize("DataMode.Ascending");
        public static string Descending => IVLocalizationManager.Localize("DataMode.Descending");
        public static string InToOut => IVLocalizationManager.Localize("DataMode.InToOut");
        public static string OutToIn => IVLocalizationManager.Localize("DataMode.OutToIn");
        public static string BackSpin => IVLocalizationManager.Localize("DataMode.BackSpin");
        public static string TopSpin => IVLocalizationManager.Localize("DataMode.TopSpin");
        public static string FaceOpened => IVLocalizationManager.Localize("DataMode.FaceOpened");
        public static string FaceClosed => IVLocalizationManager.Localize("DataMode.FaceClosed");
        public static string Rpm => IVLocalizationManager.Localize("DataUnit.Rpm");
        public static string R => IVLocalizationManager.Localize("DataUnit.Right");
        public static string L => IVLocalizationManager.Localize("DataUnit.Left");
    }

    #region ClubData

    [Header("Club Data")]
    [SerializeField] private TopViewFrame _topViewFrame;
    [SerializeField] private SideViewFrame _sideViewFrame;
    /// <summary>
    /// Every indicator arc is masked to this panel in CheckVectorLine, and VisibleVectorLine
    /// toggles the panel's active state.
    /// </summary>
    [Space]
    [SerializeField] private RectTransform _clubDataVectorLineMask;
    
    /// <summary>
    /// Its size, compared with the screen size, sets Offset in SetCanvasRate.
    /// </summary>
    [SerializeField] private RectTransform UICanvasRect;
    
    private Vector3 _canvasSizeDelta;
    /// <summary>
    /// Scaled once by Offset.y in SetCanvasRate; arcs created before that scaling keep the unscaled
    /// width.
    /// </summary>
    private float _lineWidth = 2f;
    private bool _dataLoaded;
    private bool _hasPlayedClubSound;

    /// <summary>
    /// One arc per VectorKind, indexed by the enum value and created lazily in CheckVectorLine.
    /// </summary>
    private readonly VectorLine[] _vectorLines = new VectorLine[6];

    private const int SegmentCount = 200;

    private readonly Color _indicatorColor = Color.red;

    /// <summary>
    /// Indexed through GetRadiusIndex and scaled by 1080 / screen height in DrawIndicator.
    /// </summary>
    private readonly float[] _redIndicatorRadius = {255f, 150f, 155f, 120f}; // 1080 height 사이즈 기준
    /// <summary>
    /// Extra arc length added to every indicator, so arcs reach past the value and a zero value
    /// still shows a short stub.
    /// </summary>
    private const float RedIndicatorRemainLength = 20f;
    /// <summary>
    /// Null until the first SetCanvasRate. DrawIndicator reads .Value, so DrawSwingData sets it
    /// before drawing any arc.
    /// </summary>
    public Vector2? Offset { get; private set; }
    
    /// <summary>
    /// Keyed by int and toggled alongside the mask in VisibleVectorLine.
    /// </summary>
    private readonly Dictionary<int, VectorLine> _topDistanceVectorLines = new Dictionary<int, VectorLine>();
    private readonly Dictionary<int, VectorLine> _sideDistanceVectorLines = new Dictionary<int, VectorLine>();
    private const float ArrowAngle = 58f;

    /// <summary>
    /// These starting values mean the first OnClubChanged for a right-handed player holding a
    /// putter returns early and leaves the sprites as the scene set them.
    /// </summary>
    private IVClubTypeEnum _previousClub = IVClubTypeEnum.Putter;
    private HandedOption _previousHanded = HandedOption.Right;
    
    private const int DataModeFontSize = 24;
    private const int SpinFontSize = 41;

    #endregion


    /// <summary>
    /// Frames are initialised before the listeners are added, since a listener can start a draw
    /// that reads the captured positions. The dynamic-loft listener is the single trigger for a
    /// full redraw.
    /// </summary>
    private void Awake()
    {
        _topViewFrame.Init(this);
        _sideViewFrame.Init(this);

        IVGameEvent.AddListener(IVGameEventEnum.SceneLoaded, OnSceneLoaded);
        IVGameEvent.AddListener(IVGameEventEnum.ModalPopupClosed, OnGameMenuClosed);
        IVGameData.ClubData.AddListener(ClubDataEnum.DynamicLoft, OnClubData);
    }

    private void OnEnable()
    {
        IVGameEvent.AddListener(IVGameEventEnum.ModalPopupOpend, OnGameMenuOpend);
        IVGameEvent.AddListener(IVGameEventEnum.SwitchDataMode, OnDataModeSwithced);
        IVGameEvent.AddListener(IVGameEventEnum.Shot, OnClubChanged);
        IVGameEvent.AddListener(IVGameEventEnum.ShotDone, OnShotDone);
    }

    private void OnDisable()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.ModalPopupOpend, OnGameMenuOpend);
        IVGameEvent.RemoveListener(IVGameEventEnum.Shot, OnClubChanged);
        IVGameEvent.RemoveListener(IVGameEventEnum.ShotDone, OnShotDone);
    }

    private void OnDestroy()
    {
        IVGameData.ClubData.RemoveListener(ClubDataEnum.DynamicLoft, OnClubData);
        IVGameEvent.RemoveListener(IVGameEventEnum.SwitchDataMode, OnDataModeSwithced);
        // ModalPopupClosed is added in Awake and removed here, so it stays registered across a
        // disable and re-enable.
        IVGameEvent.RemoveListener(IVGameEventEnum.ModalPopupClosed, OnGameMenuClosed);
    }

    /// <summary>
    /// Removes itself on the first call, so the reset and sprite refresh run once per component.
    /// </summary>
    private void OnSceneLoaded()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.SceneLoaded, OnSceneLoaded);
        
        UIReset();
        OnClubChanged();
    }

    /// <summary>
    /// Both arguments are ignored; the redraw reads every value straight from the game data.
    /// </summary>
    private void OnClubData(float value, bool isValid)
    {
        DrawSwingData();
    }


    private void OnShotDone()
    {
        IVSoundManager.PlayDatamodeResult();
    }


    /// <summary>
    /// Also bound to the Shot event, where it only updates the club sprites if the club or
    /// handedness has changed.
    /// </summary>
    private void OnClubChanged()
    {
        // The sprites are refreshed only when the club type or the handedness changes.
        if (_previousClub == IVGameData.CurrentPlayer.currentClub.type &&
            _previousHanded == IVGameData.CurrentPlayer.handed)
        {
            return;
        }
        _previousClub = IVGameData.CurrentPlayer.currentClub.type;
        
        var handed = IVGameData.CurrentPlayer.handed;
        _previousHanded = handed;

        // The top-view and side-view sprites come from the current club, chosen by handedness.
        var topClubInfo = handed == HandedOption.Right
            ? IVGameData.CurrentPlayer.currentClub.datamodeTopRight
            : IVGameData.CurrentPlayer.currentClub.datamodeTopLeft;

        var sideClubInfo = handed == HandedOption.Right
            ? IVGameData.CurrentPlayer.currentClub.datamodeSideRight
            : IVGameData.CurrentPlayer.currentClub.datamodeSideLeft;

        _topViewFrame.TopViewDriver.sprite =  topClubInfo;
        _sideViewFrame.SideViewDriver.sprite = sideClubInfo;
    }

    private void OnDataModeSwithced()
    {
        OnClubChanged();
    }

    private void OnGameMenuOpend()
    {
        VisibleVectorLine(false);
    }

    private void OnGameMenuClosed()
    {
        VisibleVectorLine(true);
    }


    /// <summary>
    /// Rotates the point counterclockwise by targetAngle degrees in double precision, with the
    /// angle converted to radians first. For (100, 0) at 30 degrees it gives about (86.6, 50);
    /// callers use only x.
    /// </summary>
    private Vector2 RepositionSpinInfo(Vector3 originPos, float targetAngle)
    {
        var angle = (double) targetAngle;
        var x = (double) originPos.x;
        var y = (double) originPos.y;

        var sinX = angle * Math.PI / 180;

        var xPos = x * Math.Cos(sinX) - y * Math.Sin(sinX);
        var yPos = x * Math.Sin(sinX) + y * Math.Cos(sinX);

        return new Vector2((float) xPos, (float) yPos);
    }


    /// <summary>
    /// Maps degrees to image fill, where a full fill stands for 360 degrees, so 45 degrees gives
    /// 0.125 and 90 gives 0.25.
    /// </summary>
    private float CalcFillAmount(float value)
    {
        return 0.5f / 180 * Mathf.Abs(value);
    }

    /// <summary>
    /// The rotation is applied in world space, and the fill follows from the value's size alone, so
    /// the sign is handled only through the rotation the caller picks.
    /// </summary>
    private void DrawSector(float value, Image img, Quaternion rotation)
    {
        var fillAmout = CalcFillAmount(value);
        img.transform.rotation = rotation;
        img.fillAmount = fillAmout;
    }

    /// <summary>
    /// Converts the angle to arc length, adds addLength, and converts back: degree +
    /// addLength·180/(π·radius). With radius 255, 10 degrees and 20 added, the result is about
    /// 14.49 degrees.
    /// </summary>
    private float GetArcAngle(float radius, float degree, float addLength)
    {
        addLength = radius * degree * Mathf.PI / 180 + addLength;
        return addLength * 180 / (Mathf.PI * radius);
    }

    /// <summary>
    /// Runs once; later calls return at the null check. If the canvas aspect is at least the
    /// screen's, the ratio is screen/canvas, otherwise canvas/screen. A 1920×1080 canvas on a
    /// 1280×720 screen has equal aspects and gives about (0.667, 0.667).
    /// </summary>
    private void SetCanvasRate()
    {
        if (Offset != null) return;
        
        _canvasSizeDelta = UICanvasRect.sizeDelta;
        Offset = _canvasSizeDelta.x / _canvasSizeDelta.y >= Screen.width /
            (float) Screen.height
            ? new Vector2(Screen.width / _canvasSizeDelta.x, Screen.height / _canvasSizeDelta.y)
            : new Vector2(_canvasSizeDelta.x / Screen.width, _canvasSizeDelta.y / Screen.height);
        // Scaling happens only here, after the early return, so the width is never multiplied
        // twice.
        _lineWidth *= Offset.Value.y;
    }

    /// <summary>
    /// Creates the arc the first time a kind is drawn, with room for 201 points, the current line
    /// width, the red colour and the mask. Later calls reuse it unchanged.
    /// </summary>
    private void CheckVectorLine(VectorKind kind)
    {
        var key = $"{kind}_LineArc";

        if (_vectorLines[(int) kind] == null)
        {
            _vectorLines[(int) kind] = new VectorLine(key, new List<Vector2>(200 + 1), null,
                _lineWidth, LineType.Continuous, Joins.Weld);
            _vectorLines[(int) kind].color = _indicatorColor;
            _vectorLines[(int) kind].SetMask(_clubDataVectorLineMask.gameObject); //panel object
            _vectorLines[(int) kind].rectTransform.localPosition = Vector3.zero;
            _vectorLines[(int) kind].rectTransform.anchoredPosition = Vector3.zero;
            _vectorLines[(int) kind].rectTransform.localRotation = Quaternion.identity;
            _vectorLines[(int) kind].rectTransform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Direction, path, angle and attack angle share the largest radius, dynamic loft uses index 2
    /// and face angle index 3.
    /// </summary>
    private int GetRadiusIndex(VectorKind kind)
    {
        switch (kind)
        {
            case VectorKind.Direction:
            case VectorKind.IntoOut:
            case VectorKind.Angle:
            case VectorKind.Descending:
                return 0;
            case VectorKind.DynamicLoft:
                return 2;
            case VectorKind.FaceOpened:
                return 3;
            default:
                return -1;
        }
    }

    /// <summary>
    /// Draws a red arc centred on the line's origin, starting at basePoint and spanning the value
    /// plus the remain length. The sign of the value, flipped by reverse, decides which side of
    /// basePoint the arc takes.
    /// </summary>
    private void DrawIndicator(VectorKind kind, float value, float basePoint,  Vector2 anchoredPosition, bool none = false, bool reverse= false)
    {
        CheckVectorLine(kind);

        var idx = (int) kind;
        // The radius in the table is for a 1080-pixel-high screen. On a 2160 screen, 255 becomes
        // 127.5 before Offset.x is applied.
        var drawRadius = _redIndicatorRadius[GetRadiusIndex(kind)] * (1080f / (Screen.height));
        var arcAngle = GetArcAngle(drawRadius, Mathf.Abs(value), RedIndicatorRemainLength);
        var offsetedDrawRadius = drawRadius * Offset.Value.x;

        // At zero, none gives a 0.01-degree sliver and otherwise a stub whose length is only the
        // remain length.
        if (Mathf.Approximately(0f, value))
        {
            if (none)
            {
                _vectorLines[idx].MakeArc(Vector3.zero, offsetedDrawRadius, offsetedDrawRadius, basePoint,
                    basePoint + 0.01f);
            }
            else
            {
                _vectorLines[idx].MakeArc(Vector3.zero, offsetedDrawRadius, offsetedDrawRadius, basePoint,
                    basePoint + arcAngle);
            }
        }
        else
        {
            // When the tested sign is positive the arc runs counterclockwise from basePoint;
            // otherwise it ends at basePoint.
            var valueBool = value > 0;
            if (reverse ? !valueBool : valueBool)
            {
                _vectorLines[idx].MakeArc(Vector3.zero, offsetedDrawRadius, offsetedDrawRadius, basePoint,
                    basePoint + arcAngle);
            }
            else
            {
                _vectorLines[idx].MakeArc(Vector3.zero, offsetedDrawRadius, offsetedDrawRadius, basePoint - arcAngle,
                    basePoint);
            }
        }

        // The position is set after MakeArc and before Draw so each redraw lands on the frame's
        // anchor.
        _vectorLines[idx].rectTransform.anchoredPosition = anchoredPosition;
        _vectorLines[idx].Draw();
    }

    /// <summary>
    /// The member order is the index into the six-slot _vectorLines array, so adding a member needs
    /// a larger array.
    /// </summary>
    private enum VectorKind
    {
        Direction,
        IntoOut,
        Angle,
        Descending,
        FaceOpened,
        DynamicLoft
    }

    /// <summary>
    /// Shows or hides the mask panel the arcs are bound to, and sets the active flag of every
    /// stored distance line.
    /// </summary>
    public void VisibleVectorLine(bool on)
    {
        Debug.Log($"VisibleVectorLine({on})");

        _clubDataVectorLineMask.gameObject.SetActive(on);

        foreach (var line in _sideDistanceVectorLines)
        {
            line.Value.active = on;
        }

        foreach (var line in _topDistanceVectorLines)
        {
            line.Value.active = on;
        }
    }

    private void UIReset()
    {
        _topViewFrame.UIReset();
        _sideViewFrame.UIReset();
    }


    /// <summary>
    /// Line visibility follows whether the top frame is active in the hierarchy, and the canvas
    /// ratio is set before any arc is drawn. Direction is drawn before side spin and angle before
    /// back spin, because the spin labels read the ball position those calls move.
    /// </summary>
    private void DrawSwingData()
    {
        VisibleVectorLine(_topViewFrame.Self.activeInHierarchy);

        SetCanvasRate();
        
        // The top view's direction line length also sizes the path and attack-angle label offsets.
        var lineLength = _topViewFrame.DirectionLine.transform.GetComponent<RectTransform>().sizeDelta.x;


        // Invalid values are still drawn as zero so the line, sector and arc are reset, and only
        // the label is hidden.
        if (!IVGameData.ShotData.IsValidDirection)
        {
            _topViewFrame.DirectionInfo.gameObject.SetActive(false);
            _topViewFrame.DrawDirection(0f);
        }
        else
        {
            _topViewFrame.DrawDirection(IVGameData.ShotData.Direction);
            _topViewFrame.DirectionInfo.gameObject.SetActive(true);
        }

        if (!IVGameData.ShotData.IsValidSideSpin)
        {
            // The real direction is passed even when side spin is invalid, because it still
            // decides where the hidden label is placed.
            _topViewFrame.DrawSideSpin(0f, IVGameData.ShotData.Direction);
            _topViewFrame.SideSpinInfo.gameObject.SetActive(false);
        }
        else
        {
            _topViewFrame.DrawSideSpin(IVGameData.ShotData.SideSpin, IVGameData.ShotData.Direction);
            _topViewFrame.SideSpinInfo.gameObject.SetActive(true);
        }

        if (!IVGameData.ClubData.IsValidPath)
        {
            _topViewFrame.InToOutInfo.gameObject.SetActive(false);
            _topViewFrame.DrawInToOut(0f, lineLength);
        }
        else
        {
            _topViewFrame.DrawInToOut(IVGameData.ClubData.Path, lineLength);
            _topViewFrame.InToOutInfo.gameObject.SetActive(true);
        }

        if (!IVGameData.ClubData.IsValidFaceAngle)
        {
            _topViewFrame.FaceOpenedInfo.gameObject.SetActive(false);
            _topViewFrame.DrawFaceOpened(0f);
        }
        else
        {
            _topViewFrame.DrawFaceOpened(IVGameData.ClubData.FaceAngle);
            _topViewFrame.FaceOpenedInfo.gameObject.SetActive(true);
        }

        if (!IVGameData.ShotData.IsValidAngle)
        {
            _sideViewFrame.AngleInfo.gameObject.SetActive(false);
            _sideViewFrame.DrawAngle(0f);
        }
        else
        {
            _sideViewFrame.DrawAngle(IVGameData.ShotData.Angle);
            _sideViewFrame.AngleInfo.gameObject.SetActive(true);
        }

        if (!IVGameData.ShotData.IsValidBackSpin)
        {
            // The real launch angle is passed even when back spin is invalid, to keep the label
            // placement rule.
            _sideViewFrame.DrawBackSpin(0f, IVGameData.ShotData.Angle);
            _sideViewFrame.BackSpinInfo.gameObject.SetActive(false);
        }
        else
        {
            _sideViewFrame.DrawBackSpin(IVGameData.ShotData.BackSpin, IVGameData.ShotData.Angle);
            _sideViewFrame.BackSpinInfo.gameObject.SetActive(true);
        }

        if (!IVGameData.ClubData.IsValidAttackAngle)
        {
            _sideViewFrame.DescendingInfo.gameObject.SetActive(false);
            _sideViewFrame.DrawDescending(0f, lineLength);
        }
        else
        {
            _sideViewFrame.DrawDescending(IVGameData.ClubData.AttackAngle, lineLength);
            _sideViewFrame.DescendingInfo.gameObject.SetActive(true);
        }

        if (!IVGameData.ClubData.IsValidDynamicLoft)
        {
            _sideViewFrame.DynamicLoftInfo.gameObject.SetActive(false);
            _sideViewFrame.DrawDynamicLoft(0f);
        }
        else
        {
            _sideViewFrame.DrawDynamicLoft(IVGameData.ClubData.DynamicLoft);
            _sideViewFrame.DynamicLoftInfo.gameObject.SetActive(true);
        }
    }
}
