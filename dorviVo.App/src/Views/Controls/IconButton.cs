/*
 * The button the header and the dialogs use for their actions: a plain Button whose Content is its
 * icon or caption and whose Foreground the header's code-behind recolours on hover.
 */
namespace dorviVo.App.Views.Controls
{
    using System.Windows.Controls;

    /// <summary>
    /// Button showing an icon or a caption as its content.
    /// </summary>
    public class IconButton : Button
    {
    }
}
