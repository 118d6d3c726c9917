namespace STM
{
    /// <summary>
    /// An interface that exposes the ownership of something.
    /// </summary>
    public interface IOwnableData
    {
        /// <summary>
        /// Retreives the owner of the object.
        /// </summary>
        object Owner
        {
            // This is read-only. The owner is typed as object, so callers must cast it.
            get;
        }
    }
}
