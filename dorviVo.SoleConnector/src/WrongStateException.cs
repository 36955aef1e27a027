namespace dorviVo.SoleConnector
{
    using System;

    /// <summary>
    /// Thrown if an action is called in a situation where
    /// a different action is expected, or where the state
    /// does not allow that type of action.
    /// </summary>
    public class WrongStateException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WrongStateException"/> class.
        /// </summary>
        public WrongStateException()
        {
        }
    }
}
