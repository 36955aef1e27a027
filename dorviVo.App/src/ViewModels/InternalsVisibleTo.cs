using System.Runtime.CompilerServices;

// The tests drive the internal view models and the StateManager.
[assembly: InternalsVisibleTo("dorviVo.Tests")]
