// TestViewModel names CompareSelectionType without a using of its own.
global using static dorviVo.App.FunctionInterface.FunctionInterface;

namespace dorviVo.App.FunctionInterface
{
    public static class FunctionInterface
    {
        /// <summary>
        /// Side of the comparison view a test is selected for.
        /// </summary>
        public enum CompareSelectionType
        {
            Left,
            Right
        }
    }
}
