using System.Collections.Generic;

namespace BelviLix.Plugins.Dalvivia.ConnectionModule
{
    /// <summary>
    /// Project in JSON
    /// </summary>
    public class Project
    {
        /// <summary>
        /// Gets or sets the groups.
        /// </summary>
        /// <value>
        /// The groups.
        /// </value>
        public List<Group> Groups { get; set; }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public string Id { get; set; }
    }
}
