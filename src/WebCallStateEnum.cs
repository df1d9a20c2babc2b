namespace BelviLix.Plugins.Dalvivia.ConnectionModule
{
    /// <summary>
    /// Calculation state of a unit, as the web application reports it in <see cref="Ahu.State"/>.
    /// A unit that was never calculated has state 0, which is neither value.
    /// </summary>
    public enum WebCallStateEnum
    {
        /// <summary>
        /// Calculated.
        /// </summary>
        Done = 1,

        /// <summary>
        /// Calculated with warnings.
        /// </summary>
        DoneWarnings = 2
    }
}
