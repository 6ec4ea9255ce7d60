namespace ValHUD.UI
{
    // A view that shows a resource's current and maximum value.
    internal interface IResourceView
    {
        /// <summary>
        /// dt drives the time-based parts, such as the catching-up trail and auto-hiding.
        /// </summary>
        void UpdateValue(float current, float max, float dt);
    }
}
