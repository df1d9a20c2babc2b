/*
 * Drives an embedded web configurator session for an air handling unit. It polls the Auth endpoint
 * until the user is logged in, then either creates a new project with one unit or updates an
 * existing unit with the host's airflows and pressure drops, and navigates the browser to that
 * unit. After each page load, EnableContinueButton polls the project until the relevant unit is
 * calculated. Continue then downloads the project archive and reads its XML into
 * DownloadingResults, while closing without Continue posts the saved values back. ProjectID,
 * AhuID, previousAhu and the two cancellation tokens carry state between these steps, and the view
 * must set DalviviaWebApplicationView and Browser before StartToNavigate.
 */
using Microsoft.Win32;
using Progman.WPFAPI.Utils;
using Progman.WPFAPI.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;

namespace BelviLix.Plugins.Dalvivia.ConnectionModule
{
    public class DalviviaWebApplicationViewModel : VMBase
    {
        /// <summary>
        /// Holds the last RootProject deserialized while creating a project; GetProjectAndAhuID
        /// copies its IDs into ProjectID and AhuID.
        /// </summary>
        private RootProject project;
        private bool revit;
        private string applicationName = string.Empty;
        /// <summary>
        /// JSON of the unit as read just before UpdateAhuProperties posted new values. While it is
        /// empty, RevertAhuChanges has nothing to restore, which is the case for every "new"
        /// session.
        /// </summary>
        private string previousAhu = string.Empty;
        /// <summary>
        /// Stops the login polling. It is created once in the constructor and cancelled by
        /// IsUserLogged as soon as a login is seen.
        /// </summary>
        private CancellationTokenSource tokenIsUserLogged;
        /// <summary>
        /// Stops the calculation polling. EnableContinueButton replaces it on every page load.
        /// </summary>
        private CancellationTokenSource tokenIsUnitsCalculated;

        public DalviviaWebApplicationViewModel(string applicationName, bool callerIsRevitPlugin)
        {
            this.applicationName = applicationName;
            this.revit = callerIsRevitPlugin;
            this.IsContinueButtonEnabled = false;
            this.UserLoggedIn = false;
            this.tokenIsUserLogged = new CancellationTokenSource();
        }

        #region Properties

        public IWebApplicationView DalviviaWebApplicationView { get; set; }

        public string Address { get; set; }

        /// <summary>
        /// Compared against "new" and "open". Any other value means no project or unit is created
        /// or updated after login.
        /// </summary>
        public string PostAction { get; set; }

        public string WebApplicationUrl { get; set; }
        /// <summary>
        /// Endpoint paths are appended by plain concatenation, for example "Ahu/" + AhuID, so this
        /// value must end with a slash.
        /// </summary>
        public string ApiUrl { get; set; }

        public string ApplicationName { get; set; }

        public bool UserLoggedIn { get; private set; }

        public bool IsContinueButtonEnabled { get; private set; }

        public RelayCommand Download { get; private set; }

        #region Post

        public string SessionID { get; set; }
        public string UserID { get; set; }
        public string ProjectID { get; set; }
        public string AhuID { get; set; }
        public string SpecialName { get; set; }
        public string SpecialValue { get; set; }

        #endregion

        #region Pressure drops and airflows
        /// <summary>
        /// Airflows and pressure drops arrive as strings and are parsed only in GetAhuInputValues.
        /// An empty string or "0" counts as not given.
        /// </summary>
        public string AirFlowSupply_ls { get; set; }

        public string AirFlowExtract_ls { get; set; }

        public string PressureDropSupply_Pa { get; set; }

        public string PressureDropExtract_Pa { get; set; }

        public string PressureDropOutdoor_Pa { get; set; }

        public string PressureDropExhaust_Pa { get; set; }
        #endregion

        /// <summary>
        /// Set by the view and set again after every page load. It is read by GetBrowserAddress and
        /// DownloadProject.
        /// </summary>
        public System.Windows.Forms.WebBrowser Browser { get; set; }

        /// <summary>
        /// Decoded text of the XML file found in the downloaded project archive. It stays null when
        /// no archive or XML file was obtained.
        /// </summary>
        public string DownloadingResults { get; private set; }

        public string DialogsTitle
        {
            // With an empty applicationName and version 2.1.5 this gives "BelviLix plugin -
            // 2.1.5". Without InstallationInfo it gives "BelviLix plugin - " with an empty
            // version.
            get
            {
                string appName = "BelviLix plugin";
                if (!string.IsNullOrEmpty(applicationName))
                {
                    appName = applicationName;
                }

                string version = string.Empty;

                if (InstallationInfo.GetInstance() != null)
                {
                    System.Version v = InstallationInfo.GetInstance().GetApplicationVersion();
                    version = string.Format("{0}.{1}.{2}", v.Major, v.Minor, v.Build);
                }

                return string.Format("{0} - {1}", appName, version);
            }
        }

        public string HelpText
        {
            get
            {
                return "Calculate air handling unit(s) and go to the Results page. Then press Continue button.";
            }
        }

        public System.Windows.Visibility UserCodeVisibility
        {
            get
            {
                return System.Windows.Visibility.Collapsed;
            }
        }

        public string UserCodeText
        {
            get
            {
                return string.Empty;
            }
        }
        #endregion

        #region Public methods

        public void NavigateToAddress()
        {
            // Nothing is navigated until the view has registered itself through the constructor.
            if (this.DalviviaWebApplicationView == null)
            {
                return;
            }

            // A logged-in session with both IDs opens the unit page directly. For example, base
            // URL "U", project "12" and unit "7" give "U#/projects/12/unit/7". If PostAction is
            // neither "new" nor "open", Address keeps its previous value.
            if (UserLoggedIn && !string.IsNullOrEmpty(this.ProjectID) && !string.IsNullOrEmpty(this.AhuID))
            {
                if (PostAction == "new")
                {
                    this.Address = string.Format("{0}{1}{2}{3}{4}{5}", this.WebApplicationUrl, "#/", "projects/", this.ProjectID, "/unit/", this.AhuID);
                }
                else if (PostAction == "open")
                {
                    this.Address = string.Format("{0}{1}{2}{3}{4}{5}", this.WebApplicationUrl, "#/", "projects/", this.ProjectID, "/unit/", this.AhuID);
                }
            }
            else
            {
                // Before login, or while either ID is empty, the browser goes to the
                // configurator's start page.
                this.Address = WebApplicationUrl;
            }

            this.DalviviaWebApplicationView.NavigateToAddress();
        }
        public void EnableContinueButton()
        {
            // A fresh token is created for every page load, so each load starts its own check.
            // TaskExtension.Repeat receives the task, the token, a two-second TimeSpan and a count
            // of 3. IsAllAhusCalculated cancels this token when the button is enabled or when a
            // check fails.
            this.tokenIsUnitsCalculated = new CancellationTokenSource();
            TaskExtension.Repeat(new Task(() => { this.IsAllAhusCalculated(); }), this.tokenIsUnitsCalculated, TimeSpan.FromSeconds(2), 3);
        }

        public void RevertAhuChanges()
        {
            using (CookieWebClient client = new CookieWebClient(this.WebApplicationUrl))
            {
                try
                {
                    // A non-empty response from the Auth endpoint is taken as proof that the
                    // session is still logged in.
                    string isLogged = client.DownloadString(Path.Combine(ApiUrl, "Auth/"));
                    if (!string.IsNullOrEmpty(isLogged))
                    {
                        if (!string.IsNullOrEmpty(this.previousAhu))
                        {
                            RootAhu previousRootAhu = JSonSerializeUtils.DeserializeObject<RootAhu>(this.previousAhu);
                            // Only the eight airflow and pressure drop keys that GetAhuInputValues
                            // writes are taken from the saved snapshot. This posts back exactly
                            // the values this session changed.
                            List<Property> revertProperties =
                                  previousRootAhu.Ahu.Groups.SelectMany(s => s.Properties)
                                  .Distinct()
                                  .Where(p => p.Key == "SupplyAirflowSummer"
                                         || p.Key == "SupplyAirflowWinter"
                                         || p.Key == "ExtractAirflowSummer"
                                         || p.Key == "ExtractAirflowWinter"
                                         || p.Key == "SupplyPressureDropSummer"
                                         || p.Key == "SupplyPressureDropWinter"
                                         || p.Key == "ExtractPressureDropSummer"
                                         || p.Key == "ExtractPressureDropWinter"
                                         )
                                  .ToList<Property>();

                            Group g = new Group();
                            g.Properties.AddRange(revertProperties);
                            string rootAhuContentToPost = JSonSerializeUtils.SerializeObject(g);

                            client.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                            // The restored values are posted to the same endpoint the update used.
                            // Any failure, including being logged out, is ignored so the dialog
                            // can still close.
                            client.UploadString(string.Format("{0}{1}{2}", this.ApiUrl, "Ahu/", this.AhuID), "POST", rootAhuContentToPost);
                        }
                    }
                }
                catch (Exception)
                {

                }
            }
        }
        public void TerminateTasks()
        {
            // The null checks make a repeated call, or a call before EnableContinueButton ever
            // ran, do nothing for that token.
            if (this.tokenIsUserLogged != null)
            {
                this.tokenIsUserLogged.Cancel();
                this.tokenIsUserLogged.Dispose();
                this.tokenIsUserLogged = null;
            }

            if (this.tokenIsUnitsCalculated != null)
            {
                this.tokenIsUnitsCalculated.Cancel();
                this.tokenIsUnitsCalculated.Dispose();
                this.tokenIsUnitsCalculated = null;
            }
        }
		public void DownloadProject()
        {
            string projectFile = string.Empty;
            // The client is built from the browser's current address rather than
            // WebApplicationUrl.
            using (CookieWebClient client = new CookieWebClient(this.Browser.Url.AbsoluteUri))
            {
                try
                {
                    string urlBase = string.Format("{0}{1}{2}{3}", this.ApiUrl, "Project/", this.ProjectID, "/BelviLix");

                    // The archive is saved as "<ProjectID>.mah" in the application's temp folder.
                    // A failed download is ignored and leaves no archive to open.
                    projectFile = string.Format("{0}{1}{2}", Utils.GetApplicationTempPath(this.ApplicationName), this.ProjectID, ".mah");
                    client.DownloadFile(urlBase, projectFile);
                }
                catch (Exception)
                {
                    
                }
            }

            // If the download threw before projectFile was assigned, projectFile is still an empty
            // string, File.Exists returns false and nothing is read.
            if (File.Exists(projectFile))
            {
                // unzip the given project file
                string xmlFile = string.Empty;
                string extractFolder = Path.GetDirectoryName(projectFile);
                string extractRoot = Path.GetFullPath(string.IsNullOrEmpty(extractFolder) ? "." : extractFolder);
                // The trailing separator keeps the prefix check below exact. Without it, root
                // "C:\Temp" would also accept a target in "C:\Temp2".
                if (!extractRoot.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                {
                    extractRoot += Path.DirectorySeparatorChar;
                }

                using (ZipArchive archive = ZipFile.Open(projectFile, ZipArchiveMode.Read))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        // Each entry's target is resolved to a full path, and entries that resolve
                        // outside the archive's own folder are skipped. Existing files are
                        // overwritten.
                        string destination = Path.GetFullPath(Path.Combine(extractRoot, entry.FullName));
                        if (!destination.StartsWith(extractRoot, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        // If the archive holds several XML entries, the last one listed is the one
                        // read.
                        if (entry.FullName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                        {
                            xmlFile = destination;
                        }
                        entry.ExtractToFile(destination, true);
                    }
                }

                if (!string.IsNullOrEmpty(xmlFile) && File.Exists(xmlFile))
                {
                    // The XML is decoded with code page 1252. DownloadingResults raises no change
                    // notification.
                    this.DownloadingResults = File.ReadAllText(xmlFile, Encoding.GetEncoding(1252));
                }
            }

        }

        public void StartToNavigate()
        {
            // timer to check constantly if the user is logged in.
            TaskExtension.Repeat(new Task(() => this.IsUserLogged()), this.tokenIsUserLogged, TimeSpan.FromSeconds(2), -1);
            // On a first run UserLoggedIn is still false, so NavigateToAddress opens the start
            // page. Later navigation to the unit page comes from the login polling.
            if (!this.UserLoggedIn)
            {
                // navigate to the original address
                this.NavigateToAddress();
            }
        }
        #endregion

        #region Private methods

        private string GetProjectID(string url)
        {
            string projectID = string.Empty;
            string separator = "projects/";
            if (url.ToLower().Contains(separator))
            {
                // For "U#/projects/12/unit/7/results" the text after "projects/" is
                // "12/unit/7/results", which is cut at the first slash to "12". The match is
                // tested on the lowercased URL, but the offset is found in the original.
                projectID = url.Substring(url.IndexOf(separator) + separator.Length);
                if (projectID.Contains("/"))
                {
                    projectID = projectID.Substring(0, projectID.IndexOf("/"));
                }
            }

            return projectID;
        }
        private string GetAhuID(string url)
        {
            string ahuID = string.Empty;
            string separator = "unit/";
            // A unit ID is taken only from a results page. For example, "…/unit/7/results" gives
            // "7", while "…/unit/7" gives an empty string.
            if (url.ToLower().Contains(separator) && url.ToLower().Contains("results"))
            {
                ahuID = url.Substring(url.IndexOf(separator) + separator.Length);
                if (ahuID.Contains("/"))
                {
                    ahuID = ahuID.Substring(0, ahuID.IndexOf("/"));
                }
            }

            return ahuID;
        }
        private void CreateNewProjectAndAhu(CookieWebClient client)
        {
            // Both IDs are cleared first because GetProjectAndAhuID only overwrites them with
            // non-empty values.
            this.ProjectID = string.Empty;
            this.AhuID = string.Empty;
            Group ahuInputValues = GetAhuInputValues();

            if (ahuInputValues != null && ahuInputValues.Properties != null && ahuInputValues.Properties.Count > 0)
            {
                // An empty POST to the Project endpoint creates the project, since UploadString
                // without a method posts. The reply supplies the new ProjectId.
                string resultContent = client.UploadString(Path.Combine(this.ApiUrl, "Project"), string.Empty);

                this.project = JSonSerializeUtils.DeserializeObject<RootProject>(resultContent);

                if (this.project != null && !string.IsNullOrEmpty(this.project.ProjectId))
                {
                    CreateDefaultProjectValues(client);
                    // A second empty POST adds a unit to the new project. The reply is read again
                    // so that it also carries the unit's AhuId.
                    resultContent = client.UploadString(string.Format("{0}{1}{2}{3}", this.ApiUrl, "Project/", this.project.ProjectId, "/Ahu"), string.Empty);
                    this.project = JSonSerializeUtils.DeserializeObject<RootProject>(resultContent);

                    this.GetProjectAndAhuID();
                    if (!string.IsNullOrEmpty(this.ProjectID) && !string.IsNullOrEmpty(this.AhuID))
                    {
                        //update ahu values
                        string restJson = JSonSerializeUtils.SerializeObject<Group>(ahuInputValues);
                        client.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                        // The host's values go to the new unit before navigating, so the unit page
                        // opens with them filled in.
                        client.UploadString(string.Format("{0}{1}{2}", this.ApiUrl, "Ahu/", this.AhuID), "POST", restJson);
                        this.NavigateToAddress();
                    }
                }
            }
            else
            {
                // With no usable input no project is created. The browser is sent to the start
                // page, because both IDs were cleared above.
                if (this.UserLoggedIn)
                {
                    this.NavigateToAddress();
                }
            }
        }

        private void IsAllAhusCalculated()
        {
            // The button is disabled at the start of every check and enabled only when the current
            // check succeeds. The change notification at the end is raised on every path.
            this.IsContinueButtonEnabled = false;
            if (!this.CheckOpenedPage())
            {
                // Leaving a results page ends this round of polling; the next page load starts a
                // new one.
                this.tokenIsUnitsCalculated.Cancel();
            }
            else
            {
                string browserAddress = this.GetBrowserAddress();
                this.ProjectID = this.GetProjectID(browserAddress);
                if (!string.IsNullOrEmpty(this.ProjectID) && this.Browser != null)
                {
                    using (CookieWebClient client = new CookieWebClient(browserAddress))
                    {
                        try
                        {
                            string result = client.DownloadString(Path.Combine(this.ApiUrl, "Project/", this.ProjectID));
                            if (result != null)
                            {
                                RootProject rootProject = JSonSerializeUtils.DeserializeObject<RootProject>(result);
                                if (rootProject != null)
                                {
                                    if (this.PostAction == "open")
                                    {
                                        // For an opened unit, only the unit chosen by the host has
                                        // to be calculated.
                                        this.IsContinueButtonEnabled = rootProject.IsSelectedAhuCalculated(this.AhuID);
                                    }
                                    else
                                    {
                                        // For a new project, the unit ID is read from the results
                                        // page address. The whole project must then be calculated.
                                        this.AhuID = this.GetAhuID(browserAddress);
                                        this.IsContinueButtonEnabled = rootProject.IsProjectCalculated;
                                    }

                                    if (this.IsContinueButtonEnabled)
                                    {
                                        tokenIsUnitsCalculated.Cancel();
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // A failed request or a malformed reply stops polling without enabling
                            // Continue.
                            this.tokenIsUnitsCalculated.Cancel();
                        }
                    }
                }
                else
                {
                    this.tokenIsUnitsCalculated.Cancel();
                }
            }

            this.NotifyPropertyChanged("IsContinueButtonEnabled");
        }

        private void CreateDefaultProjectValues(CookieWebClient client)
        {
            if (client != null)
            {
                if (this.project != null)
                {
                    if (!string.IsNullOrEmpty(this.project.ProjectId))
                    {
                        client.Headers.Add(HttpRequestHeader.ContentType, "application/json");

                        Group defaultProject = new Group();
                        // Name and ProjectId both get "From Plugin" followed by the local time as
                        // year, month, day, hour, minute and second. Customer is fixed to
                        // "Plugin".
                        Property projectName = new Property()
                        {
                            Key = "Name",
                            Value = string.Format("{0} {1}", "From Plugin", DateTime.Now.ToString("yyyyMMdd-HHmmss")),
                            MeasurementUnit = RootProject.StandardStringUnit
                        };
                        defaultProject.Properties.Add(projectName);

                        Property projectId = new Property()
                        {
                            Key = "ProjectId",
                            Value = string.Format("{0} {1}", "From Plugin", DateTime.Now.ToString("yyyyMMdd-HHmmss")),
                            MeasurementUnit = RootProject.StandardStringUnit
                        };
                        defaultProject.Properties.Add(projectId);

                        Property projectCustomer = new Property()
                        {
                            Key = "Customer",
                            Value = "Plugin",
                            MeasurementUnit = RootProject.StandardStringUnit
                        };
                        defaultProject.Properties.Add(projectCustomer);

                        string projectRestJson = JSonSerializeUtils.SerializeObject<Group>(defaultProject);
                        client.UploadString(string.Format("{0}{1}{2}", this.ApiUrl, "Project/", this.project.ProjectId), "POST", projectRestJson);
                    }
                }
            }
        }

        private void GetProjectAndAhuID()
        {
            // Only non-empty IDs from the reply replace the current ones, so a reply without an
            // AhuId keeps the earlier AhuID.
            if (this.project != null)
            {
                if (!string.IsNullOrEmpty(this.project.ProjectId))
                {
                    this.ProjectID = this.project.ProjectId;
                }
                if (!string.IsNullOrEmpty(this.project.AhuId))
                {
                    this.AhuID = this.project.AhuId;
                }
            }
        }

        private void UpdateAhuProperties(CookieWebClient client)
        {
            // Stops before any change when the unit cannot be found. CheckAhuExists has already
            // told the user.
            if (!this.CheckAhuExists(client))
            {
                return;
            }

            if (!string.IsNullOrEmpty(this.ProjectID) && !string.IsNullOrEmpty(this.AhuID))
            {
                Group ahuInputValues = GetAhuInputValues();
                if (ahuInputValues != null && ahuInputValues.Properties != null && ahuInputValues.Properties.Count > 0)
                {
                    if (!string.IsNullOrEmpty(this.ProjectID) && !string.IsNullOrEmpty(this.AhuID))
                    {
                        //update ahu values
                        string restJson = JSonSerializeUtils.SerializeObject<Group>(ahuInputValues);

                        //get ahu data before change
                        this.previousAhu = client.DownloadString(string.Format("{0}{1}{2}", this.ApiUrl, "Ahu/", this.AhuID));

                        client.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                        client.UploadString(string.Format("{0}{1}{2}", this.ApiUrl, "Ahu/", this.AhuID), "POST", restJson);
                        // Navigation to the unit page happens only after the post succeeds. With
                        // no usable input, the browser stays on the start page.
                        this.NavigateToAddress();
                    }
                }
            }
        }
        private bool CheckProjectExists(CookieWebClient client)
        {
            bool found = false;
            // Returns false without a request when no ProjectID is set, or when the project list
            // is empty or cannot be read.
            if (!string.IsNullOrEmpty(this.ProjectID))
            {
                string resultContent = client.DownloadString(string.Format("{0}{1}", this.ApiUrl, "Project"));
                if (!string.IsNullOrEmpty(resultContent))
                {
                    AllProjects all = JSonSerializeUtils.DeserializeObject<AllProjects>(resultContent);
                    if (all != null)
                    {
                        if (all.Projects.Count > 0)
                        {
                            found = all.Projects.Exists(proj => proj.Id == this.ProjectID);
                        }
                    }
                }
            }

            return found;
        }
        private bool CheckAhuExists(CookieWebClient client)
        {
            bool found = false;
            try
            {
                if (!string.IsNullOrEmpty(this.ProjectID) && !string.IsNullOrEmpty(this.AhuID))
                {
                    string resultContent = client.DownloadString(Path.Combine(this.ApiUrl, "Project/", this.ProjectID));
                    if (!string.IsNullOrEmpty(resultContent))
                    {
                        RootProject rootProject = JSonSerializeUtils.DeserializeObject<RootProject>(resultContent);
                        if (rootProject != null)
                        {
                            if (rootProject.Ahus.Count > 0)
                            {
                                // The unit is found only if the project's unit list contains the
                                // current AhuID.
                                found = rootProject.Ahus.Exists(ahu => ahu.AhuId == this.AhuID);
                            }
                        }
                    }
                }
            }
            catch(Exception)
            {
                found = false;
            }
            finally
            {
                // Runs on every path where the unit was not found, including empty IDs and request
                // failures, so the user always sees the message.
                if (!found)
                {
                    //Show Message Box Info Box
                    System.Windows.Forms.MessageBox.Show("The selected air handling unit is deleted from the Dalvivia Configurator, or you do not have access to the selected project.", this.applicationName);
                }
            }

            return found;
        }
        private void IsUserLogged()
        {
            using (CookieWebClient client = new CookieWebClient(this.WebApplicationUrl))
            {
                try
                {
                    // Before login this request fails or returns nothing, and the exception is
                    // ignored while UserLoggedIn is false, so polling continues quietly.
                    string isLogged = client.DownloadString(Path.Combine(this.ApiUrl, "Auth/"));
                    if (!string.IsNullOrEmpty(isLogged))
                    {
                        // The polling token is cancelled before the create or update call, so a
                        // slow server call cannot overlap with another login check.
                        this.tokenIsUserLogged.Cancel();
                        this.UserLoggedIn = true;
                        // Any exception from here on, including a FormatException from parsing a
                        // pressure drop, reaches the catch with UserLoggedIn true and shows the
                        // message.
                        this.CreateNewAhuOrUpdateAhu(client);
                    }
                }
                catch (Exception)
                {
                    // Polling has stopped once the login was seen, so a failed create or update
                    // is told to the user instead of being retried.
                    if (this.UserLoggedIn)
                    {
                        System.Windows.Forms.MessageBox.Show("The air handling unit could not be created or updated in the Dalvivia Configurator.", this.applicationName);
                    }
                }
            }
        }

        private void CreateNewAhuOrUpdateAhu(CookieWebClient client)
        {
            // "new" creates a project and unit, and "open" updates the unit named by ProjectID and
            // AhuID. Any other PostAction does nothing.
            if (this.PostAction == "new")
            {
                this.CreateNewProjectAndAhu(client);
            }
            else if (this.PostAction == "open")
            {
                this.UpdateAhuProperties(client);
            }
        }

        private bool CheckOpenedPage()
        {
            // The check is case-insensitive; any address containing "results" counts as the
            // results page.
            if (!this.GetBrowserAddress().ToLower().Contains("results"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the browser's address on the browser's own thread, as the polling runs on another.
        /// </summary>
        private string GetBrowserAddress()
        {
            return (string)this.Browser.Invoke(new Func<string>(() => this.Browser.Url.AbsoluteUri));
        }
        private Group GetAhuInputValues(int numberOfDecimalDigits = 0)
        {
            Group ahuInputValues = new Group();
            // At least one of the six values must be non-empty and differ from the text "0".
            // Otherwise an empty Group is returned, and callers test its count. The comparison is
            // on text, so "0.0" counts as given.
            if (!string.IsNullOrEmpty(this.AirFlowSupply_ls) && this.AirFlowSupply_ls != "0"
                || !string.IsNullOrEmpty(this.AirFlowExtract_ls) && this.AirFlowExtract_ls != "0"
                || !string.IsNullOrEmpty(this.PressureDropSupply_Pa) && this.PressureDropSupply_Pa != "0"
                || !string.IsNullOrEmpty(this.PressureDropOutdoor_Pa) && this.PressureDropOutdoor_Pa != "0"
                || !string.IsNullOrEmpty(this.PressureDropExtract_Pa) && this.PressureDropExtract_Pa != "0"
                || !string.IsNullOrEmpty(this.PressureDropExhaust_Pa) && this.PressureDropExhaust_Pa != "0"
                )
            {
                //Fill in airflows
                Property airFlowSummerSupply = new Property()
                {
                    Key = "SupplyAirflowSummer",
                    Value = !string.IsNullOrEmpty(this.AirFlowSupply_ls) ? this.AirFlowSupply_ls : "0",
                    MeasurementUnit = RootProject.StandardLitersPerSecondUnit
                };

                Property airFlowWinterSupply = new Property()
                {
                    Key = "SupplyAirflowWinter",
                    Value = !string.IsNullOrEmpty(this.AirFlowSupply_ls) ? this.AirFlowSupply_ls : "0",
                    MeasurementUnit = RootProject.StandardLitersPerSecondUnit
                };

                Property airFlowSummerExtract = new Property()
                {
                    Key = "ExtractAirflowSummer",
                    Value = !string.IsNullOrEmpty(this.AirFlowExtract_ls) ? this.AirFlowExtract_ls : "0",
                    MeasurementUnit = RootProject.StandardLitersPerSecondUnit
                };

                Property airFlowWinterExtract = new Property()
                {
                    Key = "ExtractAirflowWinter",
                    Value = !string.IsNullOrEmpty(this.AirFlowExtract_ls) ? this.AirFlowExtract_ls : "0",
                    MeasurementUnit = RootProject.StandardLitersPerSecondUnit
                };

                ahuInputValues.Properties.Add(airFlowSummerSupply);
                ahuInputValues.Properties.Add(airFlowWinterSupply);
                ahuInputValues.Properties.Add(airFlowSummerExtract);
                ahuInputValues.Properties.Add(airFlowWinterExtract);

                //Pressure drops supply
                decimal totalPressureDropSupply = new decimal(0);
                // Supply pressure drop is the supply value plus the outdoor value. For example,
                // "120" and "50" give "170", written with an invariant decimal point.
                if (!string.IsNullOrEmpty(this.PressureDropSupply_Pa) && this.PressureDropSupply_Pa != "0")
                {
                    totalPressureDropSupply = Convert.ToDecimal(this.PressureDropSupply_Pa, System.Globalization.CultureInfo.InvariantCulture);
                }
                if (!string.IsNullOrEmpty(this.PressureDropOutdoor_Pa) && this.PressureDropOutdoor_Pa != "0")
                {
                    totalPressureDropSupply += Convert.ToDecimal(this.PressureDropOutdoor_Pa, System.Globalization.CultureInfo.InvariantCulture);
                }

                Property pressureDropSummerSupply = new Property()
                {
                    Key = "SupplyPressureDropSummer",
                    Value = totalPressureDropSupply.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    MeasurementUnit = RootProject.StandardDecimalValueUnit
                };

                Property pressureDropWinterSupply = new Property()
                {
                    Key = "SupplyPressureDropWinter",
                    Value = totalPressureDropSupply.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    MeasurementUnit = RootProject.StandardDecimalValueUnit
                };

                //Pressure drops extract
                decimal totalPressureDropExtract = new decimal(0);
                // Extract pressure drop adds the extract and exhaust values in the same way. Text
                // that is not a number throws out of this method.
                if (!string.IsNullOrEmpty(this.PressureDropExtract_Pa) && this.PressureDropExtract_Pa != "0")
                {
                    totalPressureDropExtract = Convert.ToDecimal(this.PressureDropExtract_Pa, System.Globalization.CultureInfo.InvariantCulture);
                }
                if (!string.IsNullOrEmpty(this.PressureDropExhaust_Pa) && this.PressureDropExhaust_Pa != "0")
                {
                    totalPressureDropExtract += Convert.ToDecimal(this.PressureDropExhaust_Pa, System.Globalization.CultureInfo.InvariantCulture);
                }

                Property pressureDropSummerExtract = new Property()
                {
                    Key = "ExtractPressureDropSummer",
                    Value = totalPressureDropExtract.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    MeasurementUnit = RootProject.StandardDecimalValueUnit
                };

                Property pressureDropWinterExtract = new Property()
                {
                    Key = "ExtractPressureDropWinter",
                    Value = totalPressureDropExtract.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    MeasurementUnit = RootProject.StandardDecimalValueUnit
                };

                // Summer and winter get identical values, giving four airflow and four pressure
                // drop properties in total, matching the keys RevertAhuChanges restores.
                ahuInputValues.Properties.Add(pressureDropSummerSupply);
                ahuInputValues.Properties.Add(pressureDropWinterSupply);
                ahuInputValues.Properties.Add(pressureDropSummerExtract);
                ahuInputValues.Properties.Add(pressureDropWinterExtract);
            }
            return ahuInputValues;
        }
        #endregion
    }
}
