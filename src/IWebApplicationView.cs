namespace BelviLix.Plugins.Dalvivia.ConnectionModule
{
    /// <summary>
    /// The view that shows the web application; the view model sends it to its address.
    /// </summary>
    public interface IWebApplicationView
    {
        /// <summary>
        /// Navigates the browser to the view model's current address.
        /// </summary>
        void NavigateToAddress();
    }
}
