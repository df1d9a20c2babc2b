using System;
using System.Collections.Generic;
using BelviLix.Plugins.ConnectionModule;
using BelviLix.Plugins.Dalvivia.ConnectionModule;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.ViewModels;
using Dalvivia.Configurator;

namespace Dalvivia.Example
{
    /// <summary>
    /// Does the host program's part: opens the module in New mode on a drawing with one AHU,
    /// against the configurator stand-in on this machine.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            string url = string.Format("http://127.0.0.1:{0}/", args.Length > 0 ? args[0] : "5080");
            using (ConfiguratorServer configurator = new ConfiguratorServer(url))
            {
                configurator.Start();
                CustomerData customerData = new CustomerData
                {
                    SessionGuid = Guid.NewGuid(),
                    ApplicationName = "Example",
                    WebApplicationUrl = url,
                    ApiUrl = url + "api/",
                    Customer = "Example customer"
                };

                // ParentID matches the project ID set a few lines below, which ties the AHU to the
                // drawing it is added to.
                AhuDesign ahu = new AhuDesign { ID = "AHU 1", ParentID = "Drawing" };
                ahu.Properties["AirFlowSupply_ls"] = "120";
                ahu.Properties["AirFlowExtract_ls"] = "110";
                ahu.Properties["PressureDropSupply_Pa"] = "100";
                ahu.Properties["PressureDropExtract_Pa"] = "90";
                ahu.Properties["PressureDropOutdoor_Pa"] = "30.5";
                ahu.Properties["PressureDropExhaust_Pa"] = "20";
                AhuProject drawing = new AhuProject { ID = "Drawing" };
                drawing.Ahus.Add(ahu);

                bool? retVal;
                AhuProject result = new DalviviaWebConnectorModule("Example", new List<Type>())
                    .OpenDimensioningSoftware(drawing, customerData, ConnectionMode.New, out retVal);
                if (result == null)
                {
                    Console.WriteLine("Cancelled.");
                    return;
                }

                Console.WriteLine("Project {0}", result.ID);
                foreach (AhuDesign design in result.Ahus)
                {
                    // string.Join over the dictionary uses KeyValuePair.ToString, so a property
                    // prints as "[AirFlowSupply_ls, 120]".
                    Console.WriteLine("AHU {0}: {1}", design.ID, string.Join(", ", design.Properties));
                }
            }
        }
    }
}
