using System.Threading.Tasks;

namespace dorviVo.App.Utils.StateManager
{
    /// <summary>
    /// A dialog shown by the Navigator; it ends by setting the result of its Completion.
    /// </summary>
    public interface IDialog
    {
        TaskCompletionSource<DialogResult> Completion { get; set; }
    }
}
