/*
 * Outlines out-of-bounds and hazard areas on the minimap from scene objects. MinimapOBLineDraw
 * reads the object tagged Pole_line and treats each child as one outline whose own children are
 * its corner poles. It converts their world XZ positions to minimap coordinates and draws each
 * outline as a closed loop. Lines from the previous call first go back to per-kind pools, so
 * repeated calls reuse VectorLine objects and create new ones only when more outlines exist than
 * before.
 */
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

public class IVMinimapOBLine : MonoBehaviour
{
    [SerializeField]
    private IVMinimap _minimap;
    [SerializeField]
    private GameObject _maskObj;
    [SerializeField, Space]
    private Texture _lineTexture;
    
    private Queue<VectorLine> _obLinePool = new Queue<VectorLine>();
    private Queue<VectorLine> _hazardLinePool = new Queue<VectorLine>();
    private List<VectorLine> _obLines = new List<VectorLine>();
    private List<VectorLine> _hazardLines = new List<VectorLine>();

    public void MinimapOBLineDraw()
    {
        GameObject poleObj = GameObject.FindGameObjectWithTag("Pole_line");
        // Returning here skips the pool reset, so lines from the previous call stay visible.
        if (poleObj == null)
        {
            Debug.LogError("::IVMinimap :: Not exist Pole obj !!!! ");
            return;
        }

        // 이전 OB Line 비활성 처리 & 풀에 다시 지급
        for (int i = 0; i < _obLines.Count; i++)
        {
            _obLines[i].active = false;
            _obLines[i].points2.Clear();
            _obLinePool.Enqueue(_obLines[i]);
        }
        _obLines.Clear();
        for (int i = 0; i < _hazardLines.Count; i++)
        {
            _hazardLines[i].active = false;
            _hazardLines[i].points2.Clear();
            _hazardLinePool.Enqueue(_hazardLines[i]);
        }
        _hazardLines.Clear();

        // Line Drawer
        foreach (Transform child in poleObj.transform)
        {
            VectorLine obLine;

            // A child whose name contains OB becomes an out-of-bounds line in the texture's own
            // color; every other child becomes a red hazard line.
            if (child.name.Contains("OB"))
            {
                obLine = GetOBLine();
                _obLines.Add(obLine);
            }
            else
            {
                obLine = GetHazardLine();
                _hazardLines.Add(obLine);
            }

            // The loop follows the poles' sibling order, which therefore sets the outline's vertex
            // order.
            foreach (Transform pole in child)
            {
                var point = new Vector2(pole.position.x, pole.position.z);
                point = Convert(point);
                obLine.points2.Add(point);
            }
            // Repeating the first point closes the polygon.
            obLine.points2.Add(obLine.points2[0]);
            obLine.Draw();
        }
    }

    private VectorLine GetOBLine()
    {
        // A pooled line keeps its mask, texture and transform setup, so reactivating it is enough.
        if (_obLinePool.Count > 0)
        {
            VectorLine dequeued = _obLinePool.Dequeue();
            dequeued.active = true;
            return dequeued;
        }
        // New lines are 2 wide and continuous with welded joins. They are masked by _maskObj and
        // reset to the origin with identity rotation and unit scale.
        VectorLine vectorLine = new VectorLine($"OBLine_{_obLinePool.Count}", new List<Vector2>(), 2, LineType.Continuous, Joins.Weld);
        vectorLine.SetMask(_maskObj.gameObject);
        vectorLine.texture = _lineTexture;
        vectorLine.rectTransform.localPosition = Vector3.zero;
        vectorLine.rectTransform.anchoredPosition = Vector3.zero;
        vectorLine.rectTransform.localRotation = Quaternion.identity;
        vectorLine.rectTransform.localScale = Vector3.one;
        
        return vectorLine;
    }

    private VectorLine GetHazardLine()
    {
        if (_hazardLinePool.Count > 0)
        {
            VectorLine dequeued = _hazardLinePool.Dequeue();
            dequeued.active = true;
            return dequeued;
        }
        VectorLine vectorLine = new VectorLine($"HazardLine_{_hazardLinePool.Count}", new List<Vector2>(), 2, LineType.Continuous, Joins.Weld);
        vectorLine.SetMask(_maskObj.gameObject);
        vectorLine.texture = _lineTexture;
        vectorLine.rectTransform.localPosition = Vector3.zero;
        vectorLine.rectTransform.anchoredPosition = Vector3.zero;
        vectorLine.rectTransform.localRotation = Quaternion.identity;
        vectorLine.rectTransform.localScale = Vector3.one;
        vectorLine.color = Color.red;

        return vectorLine;
    }

    private Vector2 Convert(Vector2 phy)
    {
        Vector2 uiVector = _minimap.map_phy2img(phy);
        // The +128/+256 offset moves the point into a 256 by 512 area, and clamping keeps it
        // within 5 units of that area. Example: a mapped (300, -20) becomes (428, 236) and is
        // clamped to (261, 236).
        uiVector.x += 128;
        uiVector.y += 256;
        uiVector.x = Mathf.Clamp(uiVector.x, -5, 261);
        uiVector.y = Mathf.Clamp(uiVector.y, -5, 517);
        return uiVector;
    }
}
