namespace BelviLix.Plugins.Dalvivia.ConnectionModule
{
    /// <summary>
    /// Root AHU
    /// </summary>
    public class RootAhu
    {
        /// <summary>
        /// Gets or sets the ahu.
        /// </summary>
        /// <value>
        /// The ahu.
        /// </value>
        public Ahu Ahu { get; set; }
    }
}
