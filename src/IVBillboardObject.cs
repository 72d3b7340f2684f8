/*
 * Keeps a sprite quad facing the main camera and swaps between direction-specific sprites. Start
 * caches the camera pose and applies the first update. LateUpdate re-runs the update only after
 * the camera has moved or turned. Each update rescales the quad from its distance to the camera,
 * aligns it with the camera's rotation, and then picks a sprite from two angles: the horizontal
 * view angle selects a column, and the camera's height above the object selects the lower or upper
 * half of `_sprites`.
 */
using UnityEngine;

public class IVBillboardObject : MonoBehaviour
{
    [SerializeField] private Sprite[] _sprites;
    [SerializeField] private float _objectDistance;
    [SerializeField] private float _startRotY = 0f;

    private Camera _mainCam;
    /// <summary>
    /// Caches `Camera.main` on first use. Unity's overloaded null check makes it look up the camera
    /// again after the cached one is destroyed.
    /// </summary>
    private Camera MainCam { get
        {
            if (_mainCam == null) 
            {
                _mainCam = Camera.main;
            }
            return _mainCam;
        } }

    private Vector3 _prevCamPos;
    private Quaternion _prevCamRot;
    private SpriteRenderer _spriteRen;
    private float _spriteDistance;
    private float _angleDiff;

    public void SetBillboardVariables(Sprite[] sprites, float objectDist)
    {
        
    }

    void Start()
    {
        _spriteRen = GetComponent<SpriteRenderer>();
        // Diagonal length of the renderer's world bounds, read once at Start, so it includes
        // whatever scale the object had at that moment.
        _spriteDistance = _spriteRen.bounds.size.magnitude;
        // Replaces the serialized value with the parent's yaw, so the object must have a parent.
        // The yaw is later added to every horizontal angle.
        _startRotY = transform.parent.eulerAngles.y;
        // The array holds two rows of directional sprites, so this is 360 divided by the row
        // length. With 8 sprites it is 360 / 8 * 2 = 90 degrees per sprite.
        _angleDiff = 360f / _sprites.Length * 2;

        _prevCamPos = MainCam.transform.position;
        _prevCamRot = MainCam.transform.rotation;
        SetLookBillboard();
    }

    private void LateUpdate()
    {
        // Nothing is recomputed unless the camera's position or rotation changed since the last
        // applied update.
        if (MainCam.transform.position == _prevCamPos && MainCam.transform.rotation == _prevCamRot) return;

        SetLookBillboard();
        _prevCamPos = MainCam.transform.position;
        _prevCamRot = MainCam.transform.rotation;
    }

    private void SetLookBillboard()
    {
        SetBillboardSize();
        SetBillboardRotation();
    }

    private void SetBillboardSize()
    {
        // Worked example: `_objectDistance` 10 and `_spriteDistance` 2 give 10 / 2 * 2.1 = 10.5.
        float objectScale = _objectDistance / _spriteDistance * 2.1f;

        float distanceOfDistCam = Vector3.Distance(MainCam.transform.position, transform.position);
        distanceOfDistCam = Mathf.Clamp(distanceOfDistCam, 0.01f, 50f);

        // Within `_objectDistance` the base scale is kept. Beyond it the scale shrinks in
        // proportion: at 20 the 10.5 becomes 5.25, and any distance over 50 is treated as 50,
        // giving 2.1.
        if (distanceOfDistCam > _objectDistance)
        {
            objectScale *= _objectDistance / distanceOfDistCam;
        }
        transform.localScale = new Vector3(objectScale, objectScale, 1);
    }

    private void SetBillboardRotation()
    {
        Vector3 path = MainCam.transform.forward;
        Vector3 up = MainCam.transform.up;
        // The quad takes the camera's own orientation rather than pointing at the camera position,
        // so every billboard on screen stays parallel to the view plane.
        Quaternion lookRot = Quaternion.LookRotation(path, up);
        transform.rotation = lookRot;
        ChangeSprite(CalcualteAngleX(transform.position, MainCam.transform.position), CalculateAngleY(lookRot.eulerAngles.y));
    }

    private void ChangeSprite(float angleX, float angleY)
    {
        int index = 0;
        // Length of one sprite row. Indices 0..widthSprCnt-1 form the first row and the rest form
        // the second.
        int widthSprCnt = _sprites.Length / 2;

        // Index 0 covers the wrap-around band. With 4 columns of 90 degrees, i=1 covers [45,135),
        // i=2 covers [135,225), i=3 covers [225,315), and angles in [315,360) or [0,45) stay at 0.
        for (int i = 1; i < widthSprCnt; i++)
        {
            float marginAngle = _angleDiff * i - _angleDiff / 2;
            if(angleY >= marginAngle && angleY < marginAngle + _angleDiff)
            {
                index = i;
                break;
            }
        }

        // A camera elevation between 20 and 90 degrees moves the choice to the same column in the
        // second row.
        if(angleX >= 20f && angleX < 90f)
        {
            index += widthSprCnt;
        }
        _spriteRen.sprite = _sprites[index];
    }

    /// <summary>
    /// Returns the camera's elevation above the object in degrees: the angle between the
    /// object-to-camera vector and its horizontal projection. For example, 10 up and 10 across
    /// gives 45.
    /// </summary>
    private float CalcualteAngleX(Vector3 a, Vector3 b)
    {
        Vector3 aToB = b - a;
        Vector3 rot = new Vector3(b.x - a.x, 0f, b.z - a.z);
        
        // Returns 0 when the points coincide, when the camera is straight above, or when it is
        // level with or below the object, so those cases use the first row.
        if (aToB.magnitude == 0 || rot.magnitude == 0 || b.y <= a.y) return 0f;

        float angle = Mathf.Acos(Vector3.Dot(aToB.normalized, rot.normalized));
        angle = Mathf.Repeat(angle * Mathf.Rad2Deg, 360);
        return angle;
    }

    private float CalculateAngleY(float angleY)
    {
        var posOnScreen = MainCam.WorldToViewportPoint(transform.position);
        Vector3 camPos = MainCam.transform.position;
        // Projects the object's screen column and the screen centre to the same depth at mid
        // height. The angle between the camera rays to these two points is the object's horizontal
        // offset from the view centre.
        Vector3 centerObj = MainCam.ViewportToWorldPoint(new Vector3(posOnScreen.x, 0.5f, 10));
        Vector3 center = MainCam.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 10));
        // Objects left of screen centre get a negative offset.
        float dir = posOnScreen.x < 0.5 ? -1 : 1;

        Vector3 centerToCam = (center - camPos).normalized;
        Vector3 centerObjToCam = (centerObj - camPos).normalized;

        float angle = Mathf.Acos(Vector3.Dot(centerToCam, centerObjToCam));
        angle *= Mathf.Rad2Deg;

        // The offset is capped at 45 degrees either way before it is added.
        angle = Mathf.Clamp(angle, 0, 45) * dir;
        // Combines the camera yaw, a half turn, the screen offset and the parent's starting yaw,
        // wrapped into [0,360). Camera yaw 90, offset 10 and start yaw 0 give 290.
        angleY = Mathf.Repeat(angleY + 180f + (angle) + _startRotY, 360f);
        return angleY;
    }
}
