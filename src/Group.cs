using System.Collections.Generic;

namespace BelviLix.Plugins.Dalvivia.ConnectionModule
{
    /// <summary>
    /// Group
    /// </summary>
    public class Group
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Group"/> class.
        /// </summary>
        public Group()
        {
            // Starts with an empty list, so a new group can take properties without a null check.
            this.Properties = new List<Property>();
        }

        /// <summary>
        /// Gets or sets the properties.
        /// </summary>
        /// <value>
        /// The properties.
        /// </value>
        public List<Property> Properties { get; set; }
    }
}
