namespace Plugin.Sdk.Wpf.Enums
{
    public enum ProcessAttachingType
    {
        /// <summary>A window of its own.</summary>
        CreateNew,

        /// <summary>The window already open for that view model's type, if there is one.</summary>
        ReuseAlreadyExistent
    }
}
