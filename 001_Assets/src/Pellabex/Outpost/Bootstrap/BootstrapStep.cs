namespace Pellabex.Outpost.Bootstrap
{
    /// <summary>
    /// The start-up steps, in the order BootstrapManager.ProcessStep runs them. Each value is the step that has just
    /// been done: ProcessStep moves from it to the next one, and OutpostApp retries a failed step with
    /// BootstrapFrom(step - 1), so the order matters.
    /// </summary>
    public enum BootstrapStep
    {
        /// <summary>
        /// Nothing done yet. A failed Config step is retried from here.
        /// </summary>
        Default,
        Config,
        AssetBundles,
        IAP,
        User,
        PushNotifications
    }
}
