using System.Windows.Controls;
using System.Windows.Input;

namespace Plugin.Sdk.Wpf.Controls
{
    /// <summary>
    ///     A command button that shows the wait cursor while its command can't run.
    /// </summary>
    public class WaitingButton : Button
    {
        public WaitingButton()
        {
            IsEnabledChanged += (_, e) => Cursor = (bool)e.NewValue ? null : Cursors.Wait;
        }
    }
}
