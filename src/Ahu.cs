using System.Collections.Generic;

namespace BelviLix.Plugins.Dalvivia.ConnectionModule
{
    /// <summary>
    /// AHU
    /// </summary>
    public class Ahu
    {
        /// <summary>
        /// Gets or sets the ahu identifier.
        /// </summary>
        /// <value>
        /// The ahu identifier.
        /// </value>
        public string AhuId { get; set; }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        public int State { get; set; }

        /// <summary>
        /// Gets or sets the groups.
        /// </summary>
        /// <value>
        /// The groups.
        /// </value>
        public List<Group> Groups { get; set; }
    }
}
