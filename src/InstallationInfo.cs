using System;

namespace BelviLix.Plugins.Dalvivia.ConnectionModule
{
    /// <summary>
    /// Installation information of the module.
    /// </summary>
    public class InstallationInfo
    {
        /// <summary>
        /// The single instance.
        /// </summary>
        private static readonly InstallationInfo Instance = new InstallationInfo();

        /// <summary>
        /// Gets the single instance.
        /// </summary>
        /// <returns>The installation information.</returns>
        public static InstallationInfo GetInstance()
        {
            return Instance;
        }

        /// <summary>
        /// Gets the application version: the version of the module assembly.
        /// </summary>
        /// <returns>The version.</returns>
        public Version GetApplicationVersion()
        {
            return this.GetType().Assembly.GetName().Version;
        }
    }
}
