namespace ZalbeDor
{
    /// <summary>
    /// Defines the three possible modes of the Workspace.
    /// </summary>
    public enum InteractionEnum
    {
        /// <summary>
        /// The Workspace is in design mode (i.e. to allow building if ScreenLibraryModels)
        /// </summary>
        Design,
        /// <summary>
        /// The Workspace is in simulation mode (i.e. to allow for simulation of the user interface).
        /// </summary>
        Simulate,
        /// <summary>
        /// The Workspace is being prepared for deployment (i.e. to allow for testing of the final software in the target environment).
        /// </summary>
        Specify,
        /// <summary>
        /// No single mode: a widget's state before its first mode is set.
        /// </summary>
        All
    };
}
