/*
 * UI settings model holding the dark-mode and speech-template switches.
 */
namespace Plugin.App.Models
{
    public class UiConfig
    {
        public bool DarkMode { get; set; }
        
        public bool EnableSpeechTemplate { get; set; }
    }
}
