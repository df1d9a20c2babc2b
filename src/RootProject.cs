using System.Collections.Generic;
using System.Linq;

namespace BelviLix.Plugins.Dalvivia.ConnectionModule
{
    /// <summary>
    /// Root project
    /// </summary>
    public class RootProject
    {
        /// <summary>
        /// Measurement unit of a text value.
        /// </summary>
        public const int StandardStringUnit = 0;

        /// <summary>
        /// Measurement unit of an airflow in liters per second.
        /// </summary>
        public const int StandardLitersPerSecondUnit = 1;

        /// <summary>
        /// Measurement unit of a plain decimal value, such as a pressure drop in pascals.
        /// </summary>
        public const int StandardDecimalValueUnit = 2;

        /// <summary>
        /// Gets or sets the project identifier.
        /// </summary>
        /// <value>
        /// The project identifier.
        /// </value>
        public string ProjectId { get; set; }

        /// <summary>
        /// Gets or sets the ahu identifier.
        /// </summary>
        /// <value>
        /// The ahu identifier.
        /// </value>
        public string AhuId { get; set; }

        /// <summary>
        /// Gets or sets the project.
        /// </summary>
        /// <value>
        /// The project.
        /// </value>
        public Project Project { get; set; }

        /// <summary>
        /// Gets or sets the ahus.
        /// </summary>
        /// <value>
        /// The ahus.
        /// </value>
        public List<Ahu> Ahus { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is project calculated.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is project calculated; otherwise, <c>false</c>.
        /// </value>
        public bool IsProjectCalculated
        {
            get
            {
                // Ahus must not be null here. At least one AHU in state Done or DoneWarnings marks
                // the whole project as calculated; any other state does not count.
                if (this.Ahus.Count() >= 1)
                {
                    return this.Ahus.Any(a => a.State == (int)WebCallStateEnum.Done || a.State == (int)WebCallStateEnum.DoneWarnings);
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Determines whether [is selected ahu calculated] [the specified ahu identifier].
        /// </summary>
        /// <param name="ahuID">The ahu identifier.</param>
        /// <returns>
        ///   <c>true</c> if [is selected ahu calculated] [the specified ahu identifier]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsSelectedAhuCalculated(string ahuID)
        {
            // Returns false for an empty list, a blank ID or an ID that is not found. Ahus must
            // not be null.
            if (this.Ahus.Count() < 1 || string.IsNullOrWhiteSpace(ahuID))
                return false;

            // IDs are compared exactly and case-sensitively; if an ID appears twice, the first AHU
            // wins.
            var selectedAhu = this.Ahus.FirstOrDefault(a => a.AhuId == ahuID);
            if (selectedAhu != null)
            {
                if (selectedAhu.State == (int)WebCallStateEnum.Done || selectedAhu.State == (int)WebCallStateEnum.DoneWarnings)
                    return true;
            }

            return false;
        }
    }
}
