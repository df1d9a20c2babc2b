using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace BelviLix.Plugins.Dalvivia.ConnectionModule
{
    using BelviLix.Plugins.ConnectionModule;
    using BelviLix.Plugins.Models;
    using BelviLix.Plugins.Models.AHU;
    using BelviLix.Plugins.ViewModels;

    /// <summary>
    /// Module to deal with connection between Revit AHU plugin and Web based application.
    /// </summary>
    public class DalviviaWebConnectorModule : WebConnectorModule
    {
        /// <summary>
        /// Kept here as well as in the base, because the downloaded results are deserialized with
        /// these types.
        /// </summary>
        private List<Type> knownTypes = new List<Type>();

        /// <summary>
        /// Initializes a new instance of the <see cref="DalviviaWebConnectorModule"/> class.
        /// </summary>
        /// <param name="dimensioningProgramName">Name of the dimensioning program.</param>
        public DalviviaWebConnectorModule(string dimensioningProgramName, List<Type> knownTypes)
            : base(dimensioningProgramName, knownTypes)
        {
            this.knownTypes = knownTypes;
        }

        /// <summary>
        /// Open dimensioning software via WEB application.
        /// </summary>
        /// <param name="projectIn">The project in.</param>
        /// <param name="customerData">The customer data.</param>
        /// <param name="mode">The mode.</param>
        /// <returns>Dimensioned AHU project</returns>
        public override AhuProject OpenDimensioningSoftware(AhuProject projectIn, CustomerData customerData, ConnectionMode mode, out bool? retVal, string specialName = "", string specialValue = "", bool callerIsRevitPlugin = false)
        {
            // Set to false when ShowDialog throws Win32Exception or the results give no project, so
            // the caller does not take the null project for a result.
            retVal = true;

            DalviviaWebApplicationViewModel viewModel = new DalviviaWebApplicationViewModel(customerData.ApplicationName, callerIsRevitPlugin);

            viewModel.SessionID = customerData.SessionGuid.ToString();

            viewModel.ApplicationName = customerData.ApplicationName;
            viewModel.WebApplicationUrl = customerData.WebApplicationUrl;
            viewModel.ApiUrl = customerData.ApiUrl;

            // If existing Dimensioning data (not default): Carry over calculation values
            string airFlowSupply = string.Empty;
            string airFlowExtract = string.Empty;
            string pressureDropSupply = string.Empty;
            string pressureDropExtract = string.Empty;
            string pressureDropOutdoor = string.Empty;
            string pressureDropExhaust = string.Empty;
            if (projectIn != null && projectIn.Ahus != null && projectIn.Ahus.Count > 0)
            {
                // "0" and empty both count as missing, so a later AHU can fill them. Example: AHU
                // 1 has supply "0" and AHU 2 has "450", so "450" is passed on.
                foreach (var ahu in projectIn.Ahus)
                {
                    // If the first found value is empty, try next property
                    // This means that the ahu in focus might not have all the needed values
                    // Another ahu in the project might have the needed ones
                    // If all the checked value were found then do not fetch any more
                    if (airFlowSupply == "0" || airFlowSupply == string.Empty)
                        airFlowSupply = ahu.Properties.GetPropertyValue<string>("AirFlowSupply_ls", airFlowSupply);

                    if (airFlowExtract == "0" || airFlowExtract == string.Empty)
                        airFlowExtract = ahu.Properties.GetPropertyValue<string>("AirFlowExtract_ls", airFlowExtract);

                    if (pressureDropSupply == "0" || pressureDropSupply == string.Empty)
                        pressureDropSupply = ahu.Properties.GetPropertyValue<string>("PressureDropSupply_Pa", pressureDropSupply);

                    if (pressureDropExtract == "0" || pressureDropExtract == string.Empty)
                        pressureDropExtract = ahu.Properties.GetPropertyValue<string>("PressureDropExtract_Pa", pressureDropExtract);

                    if (pressureDropOutdoor == "0" || pressureDropOutdoor == string.Empty)
                        pressureDropOutdoor = ahu.Properties.GetPropertyValue<string>("PressureDropOutdoor_Pa", pressureDropOutdoor);

                    if (pressureDropExhaust == "0" || pressureDropExhaust == string.Empty)
                        pressureDropExhaust = ahu.Properties.GetPropertyValue<string>("PressureDropExhaust_Pa", pressureDropExhaust);
                }
            }

            viewModel.AirFlowSupply_ls = airFlowSupply;
            viewModel.AirFlowExtract_ls = airFlowExtract;
            viewModel.PressureDropSupply_Pa = pressureDropSupply;
            viewModel.PressureDropExtract_Pa = pressureDropExtract;
            viewModel.PressureDropOutdoor_Pa = pressureDropOutdoor;
            viewModel.PressureDropExhaust_Pa = pressureDropExhaust;

            viewModel.SpecialName = specialName;
            viewModel.SpecialValue = specialValue;
            viewModel.Address = customerData.WebApplicationUrl;
            // For any other mode PostAction is left unset.
            if (mode == ConnectionMode.New)
            {
                viewModel.PostAction = "new";
            }
            else if (mode == ConnectionMode.Open)
            {
                // Open mode needs projectIn with at least one AHU. The first AHU's ParentID and ID
                // pick what the web app opens.
                viewModel.ProjectID = projectIn.Ahus[0].ParentID;
                viewModel.AhuID = projectIn.Ahus[0].ID;
                viewModel.PostAction = "open";
            }

            DalviviaWebApplicationView webView = new DalviviaWebApplicationView(viewModel);

            try
            {
                // ShowDialog returns bool?. Only false is treated as a cancel below; null goes on
                // to deserialization.
                retVal = webView.ShowDialog();
            }
            catch (Win32Exception)
            {
                retVal = false;
                return null;
            }

            // The view is dropped, but the view model is kept because its DownloadingResults and
            // AhuID are read after the dialog.
            webView.DataContext = null;
            webView = null;

            // Dialog result is navigated back to previous page, the only values coming back are if UI was closed by cross or back button
            if (retVal == false)
                return null;

            AhuProject ahuProject = AhuProject.DeserializeAhusAndComponents(viewModel.DownloadingResults, knownTypes);
            if (ahuProject == null)
            {
                retVal = false;
                return null;
            }

            ahuProject.SelectedAhuID = viewModel.AhuID;

            if (ahuProject != null)
            {
                foreach (var child in ahuProject.Ahus)
                {
                    // Only connections of system type 221 or 241 keep the pressure drop from the
                    // web result. All others are reset to 0.
                    child.Connections.Where(
                        c => c.SystemTypeID != "221" &&
                        c.SystemTypeID != "241").ToList().ForEach(p => p.Dp_Pa = 0);

                    if (projectIn != null && projectIn.Ahus != null && projectIn.Ahus.Count > 0)
                    {
                        child.CopyConnectionSystems(projectIn.Ahus[0]);
                    }

                    child.CustomerData = customerData;

                    child.Childs.ForEach(child2 => child2.CustomerData = customerData);

                    // Must run after CustomerData is assigned, because Vendor is read from it.
                    child.Vendor = child.CustomerData.Customer;
                }
            }

            foreach (var child in ahuProject.Ahus)
            {
                // Limits are computed after the pressure drops were zeroed, so they see the zeroed
                // values.
                child.CalculateDpMinMaxLimits();
            }

            string ahuProjectID = ahuProject.ID;
            // ahuProjectID is passed by ref and may be replaced during confirmation. The new value
            // is applied only when an input project with AHUs exists.
            ConfirmProjectFileSaving(Path.GetFileName(ahuProject.ID), customerData, ref ahuProjectID);

            if (ahuProject != null && projectIn != null && projectIn.Ahus != null && projectIn.Ahus.Count > 0)
            {
                // Create new path
                ahuProject.ID = ahuProjectID;
                foreach (var design in ahuProject.Ahus)
                {
                    // Done again here, after the file confirmation, for the same AHUs as above.
                    design.CopyConnectionSystems(projectIn.Ahus[0]);
                    design.CustomerData = customerData;

                    // For now the selected revit AHU object's parentID remains the last ID whether user pressed Save or Save As in web app
                    design.ParentID = ahuProjectID;
                    design.Childs.ForEach(child => child.CustomerData = customerData);
                }
            }

            return ahuProject;
        }
    }
}
