namespace Plugin.Sdk.Interfaces
{
    /// <summary>
    ///     The plug-in's constants.
    /// </summary>
    public interface IGeneralConstantsService
    {
        /// <summary>The PIN of the iikoFront user that the plug-in acts as.</summary>
        string IikoUserPin { get; }
    }
}
