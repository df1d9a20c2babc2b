using System.Collections.Generic;

namespace BelviLix.Plugins.Dalvivia.ConnectionModule
{
    /// <summary>
    /// All projects
    /// </summary>
    public class AllProjects
    {
        /// <summary>
        /// Gets the projects.
        /// </summary>
        /// <value>
        /// The projects.
        /// </value>
        public List<Project> Projects { get; set; }
    }
}
