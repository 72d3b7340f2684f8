namespace Unity.Linq
{
    /// <summary>
    /// <see cref="Transform"/> move type.
    /// </summary>
    public enum TransformMoveType
    {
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
