using UnityEngine;

namespace Vectrosity
{
    /// <summary>
    /// Options for setting whether lines are affected by lighting and fog
    /// </summary>
    public enum Brightness
    {
        /// <summary>
        /// Affected by scene fog
        /// </summary>
        Fog,
        /// <summary>
        /// Not affected by any lighting
        /// </summary>
        None
    };

    /// <summary>
    /// Options for joins to a line
    /// </summary>
    public enum Joins
    {
        /// <summary>
        /// Sets join between any line segments
        /// </summary>
        Fill,
        /// <summary>
        /// Tries to weld line segments together at joins by moving verts from one segment to another
        /// </summary>
        Weld,
        /// <summary>
        /// No joins between line segments
        /// </summary>
        None
    };

    /// <summary>
    /// Options for an endcap added (or not) to a line
    /// </summary>
    public enum EndCap
    {
        /// <summary>
        /// Adds an endcap to the front of a line
        /// </summary>
        Front,
        /// <summary>
        /// Adds endcaps to both front and back of a line 
        /// </summary>
        Both,
        /// <summary>
        /// Adds an endcap to the front, and a mirrored endcap to the back
        /// </summary>
        Mirror,
        /// <summary>
        /// Adds an endcap to the back of a line
        /// </summary>
        Back,
        /// <summary>
        /// Doesn't add a front or back endcap
        /// </summary>
        None
    };

    /// <summary>
    /// Continuous is 0, so a default LineType is Continuous.
    /// </summary>
    public enum LineType { Continuous, Discrete, Points };

    /// <summary>
    /// Dynamic is 0, so a default Visibility is Dynamic.
    /// </summary>
    public enum Visibility { Dynamic, Static, Always, None };

    /// <summary>
    /// No access modifier, so this is internal to its assembly.
    /// </summary>
    enum CanvasState
    {
        None,
        OnCanvas,
        OffCanvas
    }

    /// <summary>
    /// No access modifier, so only code in this assembly can implement or call it.
    /// </summary>
    interface IVectorObject
    {
        void SetName(string name);
        void UpdateVerts();
        void UpdateUVs();
        void UpdateColors();
        void UpdateTris();
        void UpdateNormals();
        void UpdateTangents();
        void UpdateMeshAttributes();
        void ClearMesh();
        void SetMaterial(Material material);
        void SetTexture(Texture texture);
        void Enable(bool enable);
        void SetVectorLine(VectorLine vectorLine, Texture texture, Material material, bool useCustomMaterial);
        void Destroy();
        int VertexCount();
    }
}
