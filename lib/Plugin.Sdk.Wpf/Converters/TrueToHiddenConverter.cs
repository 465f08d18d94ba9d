/*
 * Converts bool to Visibility for ReactiveUI bindings: true gives Hidden and anything else gives
 * Visible. It bids affinity 100 only for bool to Visibility and 0 for every other pair.
 */
using System;
using System.Windows;
using ReactiveUI;

namespace Plugin.Sdk.Wpf.Converters
{
    /// <summary>
    ///     true is Hidden, false is Visible.
    /// </summary>
    public class TrueToHiddenConverter : IBindingTypeConverter
    {
        public int GetAffinityForObjects(Type fromType, Type toType) =>
            fromType == typeof(bool) && toType == typeof(Visibility) ? 100 : 0;

        public bool TryConvert(object from, Type toType, object conversionHint, out object result)
        {
            result = from is true ? Visibility.Hidden : Visibility.Visible;
            return true;
        }
    }
}
