using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using BelviLix.Plugins.Dalvivia.ConnectionModule;
using Dalvivia.Configurator;
using Progman.WPFAPI.Utils;
using Xunit;

namespace Dalvivia.ConnectionModule.Tests
{
    /// <summary>
    /// The view model against the configurator stand-in, with a recording view in place of
    /// the WPF view, which doesn't run here.
    /// </summary>
    public class DalviviaWebApplicationViewModelTests
    {
        /// <summary>
        /// Inputs returns values in this key order, so PostedInputs and the old inputs below are
        /// compared position by position against these keys.
        /// </summary>
        private static readonly string[] InputKeys =
        {
            "SupplyAirflowSummer", "SupplyAirflowWinter", "ExtractAirflowSummer", "ExtractAirflowWinter",
            "SupplyPressureDropSummer", "SupplyPressureDropWinter", "ExtractPressureDropSummer", "ExtractPressureDropWinter"
        };

        /// <summary>
        /// CreateViewModel maps these by index: supply and extract airflow, then supply, extract,
        /// outdoor and exhaust pressure drop.
        /// </summary>
        private static readonly string[] DrawingInputs = { "120", "110", "100", "90", "30.5", "20" };

        /// <summary>
        /// Each airflow appears twice, once for summer and once for winter. The supply pressure
        /// drop 130.5 equals 100 supply plus 30.5 outdoor, and the extract pressure drop 110 equals
        /// 90 extract plus 20 exhaust.
        /// </summary>
        private static readonly string[] PostedInputs = { "120", "120", "110", "110", "130.5", "130.5", "110", "110" };

        [Fact]
        public void NewUnitIsCreatedFromTheDrawingsInputsAndShown()
        {
            using (ConfiguratorServer server = StartConfigurator())
            {
                DalviviaWebApplicationViewModel viewModel = CreateViewModel(server, "new", DrawingInputs);

                viewModel.StartToNavigate();
                // Blocks until the view is sent somewhere after sign-in, or fails the test after
                // 20 seconds.
                string address = ((RecordingView)viewModel.DalviviaWebApplicationView).WaitForAddressAfterSignIn();
                // Background tasks are stopped only after the address has arrived and before the
                // server is disposed at the end of the using block.
                viewModel.TerminateTasks();

                // Assert.Single also proves that exactly one project was created.
                Project project = Assert.Single(Get<AllProjects>(server, "Project").Projects);
                Dictionary<string, string> projectValues = project.Groups.SelectMany(g => g.Properties).ToDictionary(p => p.Key, p => p.Value);
                Assert.StartsWith("From Plugin ", projectValues["Name"]);
                Assert.Equal("Plugin", projectValues["Customer"]);
                Ahu unit = Assert.Single(Get<RootProject>(server, "Project/" + project.Id).Ahus);
                Assert.Equal(PostedInputs, Inputs(server, unit.AhuId));
                Assert.Equal(server.Url + "#/projects/" + project.Id + "/unit/" + unit.AhuId, address);
            }
        }

        [Fact]
        public void NoInputsCreateNothingAndShowTheStartPage()
        {
            using (ConfiguratorServer server = StartConfigurator())
            {
                // All six inputs are blank or zero, which the test expects to skip creating a
                // project.
                DalviviaWebApplicationViewModel viewModel = CreateViewModel(server, "new", "", "0", "", "0", "", "0");

                viewModel.StartToNavigate();
                string address = ((RecordingView)viewModel.DalviviaWebApplicationView).WaitForAddressAfterSignIn();
                viewModel.TerminateTasks();

                // With nothing created, the view stays on the web application's root address.
                Assert.Equal(server.Url, address);
                Assert.Empty(Get<AllProjects>(server, "Project").Projects);
            }
        }

        [Fact]
        public void OpenedUnitIsUpdatedAndCancelPutsItsOldInputsBack()
        {
            using (ConfiguratorServer server = StartConfigurator())
            {
                string[] oldInputs = { "200", "200", "190", "190", "150", "150", "140", "140" };
                // A POST with an empty body to api/Project creates a project, and a POST to
                // api/Project/{id}/Ahu adds a unit to it.
                string projectId = Post<RootProject>(server, "Project", string.Empty).ProjectId;
                string ahuId = Post<RootProject>(server, "Project/" + projectId + "/Ahu", string.Empty).AhuId;
                Group group = new Group();
                group.Properties.AddRange(InputKeys.Select((key, i) => new Property { Key = key, Value = oldInputs[i] }));
                Post<RootAhu>(server, "Ahu/" + ahuId, JSonSerializeUtils.SerializeObject(group));

                DalviviaWebApplicationViewModel viewModel = CreateViewModel(server, "open", DrawingInputs);
                viewModel.ProjectID = projectId;
                viewModel.AhuID = ahuId;

                viewModel.StartToNavigate();
                string address = ((RecordingView)viewModel.DalviviaWebApplicationView).WaitForAddressAfterSignIn();
                Assert.Equal(server.Url + "#/projects/" + projectId + "/unit/" + ahuId, address);
                // Opening the unit overwrites its old inputs with the drawing's inputs.
                Assert.Equal(PostedInputs, Inputs(server, ahuId));

                viewModel.RevertAhuChanges();
                viewModel.TerminateTasks();

                // RevertAhuChanges must have posted the old values back before TerminateTasks
                // returned.
                Assert.Equal(oldInputs, Inputs(server, ahuId));
            }
        }

        /// <summary>
        /// Sets the view model up as the module does, with the drawing's six inputs in the module's order.
        /// </summary>
        private static DalviviaWebApplicationViewModel CreateViewModel(ConfiguratorServer server, string postAction, params string[] inputs)
        {
            DalviviaWebApplicationViewModel viewModel = new DalviviaWebApplicationViewModel("Tests", false)
            {
                ApplicationName = "Tests",
                WebApplicationUrl = server.Url,
                ApiUrl = server.Url + "api/",
                AirFlowSupply_ls = inputs[0],
                AirFlowExtract_ls = inputs[1],
                PressureDropSupply_Pa = inputs[2],
                PressureDropExtract_Pa = inputs[3],
                PressureDropOutdoor_Pa = inputs[4],
                PressureDropExhaust_Pa = inputs[5],
                Address = server.Url,
                PostAction = postAction
            };
            // The view is set after construction because RecordingView reads UserLoggedIn and
            // Address from this same view model.
            viewModel.DalviviaWebApplicationView = new RecordingView(viewModel);
            return viewModel;
        }

        private static ConfiguratorServer StartConfigurator()
        {
            // Binding to port 0 makes the system pick a free port, which is read and released so
            // the configurator can bind to it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            ConfiguratorServer server = new ConfiguratorServer(string.Format("http://127.0.0.1:{0}/", port));
            server.Start();
            return server;
        }

        private static string[] Inputs(ConfiguratorServer server, string ahuId)
        {
            Dictionary<string, string> values = Get<RootAhu>(server, "Ahu/" + ahuId).Ahu.Groups
                .SelectMany(g => g.Properties).ToDictionary(p => p.Key, p => p.Value);
            // A unit that lacks any of the eight keys makes the indexer throw
            // KeyNotFoundException, which fails the test.
            return InputKeys.Select(key => values[key]).ToArray();
        }

        private static T Get<T>(ConfiguratorServer server, string resource)
        {
            using (WebClient client = new WebClient())
            {
                return JSonSerializeUtils.DeserializeObject<T>(client.DownloadString(server.Url + "api/" + resource));
            }
        }

        private static T Post<T>(ConfiguratorServer server, string resource, string body)
        {
            using (WebClient client = new WebClient())
            {
                // UploadString sends a POST when no method is given.
                return JSonSerializeUtils.DeserializeObject<T>(client.UploadString(server.Url + "api/" + resource, body));
            }
        }

        /// <summary>
        /// Records where the view model sends the view once the user is signed in.
        /// </summary>
        private sealed class RecordingView : IWebApplicationView
        {
            private readonly DalviviaWebApplicationViewModel viewModel;
            /// <summary>
            /// A blocking collection lets the test thread wait for a navigation that happens on
            /// another thread.
            /// </summary>
            private readonly BlockingCollection<string> addresses = new BlockingCollection<string>();

            public RecordingView(DalviviaWebApplicationViewModel viewModel)
            {
                this.viewModel = viewModel;
            }

            public void NavigateToAddress()
            {
                // Navigations made before sign-in are ignored, so only the address that follows
                // sign-in is recorded.
                if (this.viewModel.UserLoggedIn)
                {
                    this.addresses.Add(this.viewModel.Address);
                }
            }

            public string WaitForAddressAfterSignIn()
            {
                string address;
                Assert.True(this.addresses.TryTake(out address, TimeSpan.FromSeconds(20)), "The view was not sent anywhere after sign-in.");
                return address;
            }
        }
    }
}
