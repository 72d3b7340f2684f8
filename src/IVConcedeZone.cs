using UnityEngine;
using UnityEngine.Events;

public class IVConcedeZone : MonoBehaviour
{
    private float radius = 1.2f;
    private Vector3 center = Vector3.zero;

    [SerializeField] private SphereCollider sphereCollider;
    [SerializeField] private LineRenderer lineRenderer;
    [SerializeField] private bool heighten = false;
    public float additionalRadius = 0f;

    private void Awake()
    {
#if !IV_DEBUG_ON
        gameObject.SetActive(false);
#endif

        if (lineRenderer == null)
        {
            lineRenderer = GetComponent<LineRenderer>();
        }
        lineRenderer.positionCount = 360;

        SetRadius(IVGameSettingManager.Concede);

        IVGameEvent.AddListener(IVGameEventEnum.SceneLoaded, OnSceneLoaded);
        IVGameSettingManager.AddListener(IVGameSettingEnum.Concede, OnConcedeChanged);
    }

    private void OnDestroy()
    {
        IVGameSettingManager.RemoveListener(IVGameSettingEnum.Concede, OnConcedeChanged);
    }

    private void OnConcedeChanged(object setting)
    {
        SetRadius((ConcedeOption)setting);
        Draw();
    }

    private void OnSceneLoaded()
    {
        IVGameEvent.RemoveListener(IVGameEventEnum.SceneLoaded, OnSceneLoaded);
        if (!IVSceneController.IsAnyGameScene && IVSceneController.CurrentScene != IVSceneEnum.NEARPIN3D_SCENE)
        {
            Destroy(gameObject);
        }
    }

    private void Update()
    {
        if (center != sphereCollider.transform.position)
        {
            Draw();
        }
    }

    private void Draw()
    {
        if (Mathf.Approximately(sphereCollider.radius, 0f))
        {
            lineRenderer.enabled = false;
            return;
        }
        else
        {
            lineRenderer.enabled = true;
        }

        center = sphereCollider.transform.position;
        radius = sphereCollider.radius - 0.1f;

        float layerUp = 0f;
        if (heighten)
        {
            layerUp = 0.01f;
        }

        float rayCastPosUp = center.y + 10f;
        for (int i = 0; i < 360; i++)
        {
            float cos = center.x + Mathf.Cos(i * Mathf.Deg2Rad) * (radius + additionalRadius);
            float sin = center.z + Mathf.Sin(i * Mathf.Deg2Rad) * (radius + additionalRadius);

            if (Physics.Raycast(new Vector3(cos, rayCastPosUp, sin), Vector3.down, out RaycastHit hit, 100f, IVUtil.FindLayerMask("Onemesh")))
            {
                lineRenderer.SetPosition(i, hit.point + Vector3.up * layerUp);
            }
        }
    }

    private void SetRadius(ConcedeOption setting)
    {
        if (setting == ConcedeOption._0ft)
        {
            sphereCollider.radius = 0f;
        }
        else if (setting == ConcedeOption._2ft)
        {
            sphereCollider.radius = IVUtil.FeetToMeter(2) + 0.1f;
        }
        else if (setting == ConcedeOption._3ft)
        {
            sphereCollider.radius = IVUtil.FeetToMeter(3) + 0.1f;
        }
        else if (setting == ConcedeOption._4ft)
        {
            sphereCollider.radius = IVUtil.FeetToMeter(4) + 0.1f;
        }
    }
}
