namespace STM
{

    /// <summary>
    /// Represents an object that contains a StateList.
    /// </summary>
    public interface IStateListOwner
    {
        /// <summary>
        /// Get the state list as an interface reference.
        /// </summary>
        STM.Objects.IStateList StateListInterface { get; }

        /// <summary>
        /// Notify the state list that owns this object that 
        /// the current object has processed all of its state
        /// operation adds and removes.
        /// </summary>
        void ProcessStateOperations(STM.Objects.IClassRoom a_ClassRoom);
    }
}
