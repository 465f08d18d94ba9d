using System;
using System.Linq;
using System.Windows.Forms;

namespace Plugin.Sdk.Wpf.Helpers
{
    public static class ScreenHelper
    {
        /// <summary>The first monitor that matches, or null.</summary>
        public static Screen GetScreen(Func<Screen, bool> predicate) => Screen.AllScreens.FirstOrDefault(predicate);
    }
}
