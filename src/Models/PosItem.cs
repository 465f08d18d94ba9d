/*
 * Selectable named entry with a key; its reactive properties notify bound views when changed.
 */
using ReactiveUI.Fody.Helpers;

namespace Plugin.App.Models
{
    public class PosItem : ReactiveUI.ReactiveObject
    {
        [Reactive] public string Name { get; set; }
        [Reactive] public string Key { get; set; }
        [Reactive] public bool Selected { get; set; }
    }
}
