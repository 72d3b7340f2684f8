namespace Unity.Linq
{
    /// <summary>
    /// <see cref="Transform"/> clone type.
    /// </summary>
    public enum TransformCloneType
    {
        /// <summary>
        /// Keep original <see cref="Transform"/> position, rotation and scale.
        /// </summary>
        KeepOriginal,

        /// <summary>
        /// Follow parent <see cref="Transform"/> position, rotation and scale.
        /// </summary>
        FollowParent,

        /// <summary>
        /// Local position is zero and local scale are one.
        /// </summary>
        Origin,

        /// <summary>
        /// Do nothing.
        /// </summary>
        DoNothing
    }
}
