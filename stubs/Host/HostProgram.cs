// Plain stand-in for the host program (the AHU design program that loads this plug-in): only the
// types and members that the module inherits and calls. The host's own work is not rebuilt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.ViewModels;

namespace BelviLix.Plugins.ConnectionModule
{
    /// <summary>
    /// How the dimensioning software is opened.
    /// </summary>
    public enum ConnectionMode
    {
        New,
        Open
    }

    /// <summary>
    /// Base of the modules that connect the host to a web based dimensioning program.
    /// </summary>
    public abstract class WebConnectorModule
    {
        protected WebConnectorModule(string dimensioningProgramName, List<Type> knownTypes)
        {
        }

        public abstract AhuProject OpenDimensioningSoftware(AhuProject projectIn, CustomerData customerData, ConnectionMode mode, out bool? retVal, string specialName = "", string specialValue = "", bool callerIsRevitPlugin = false);

        /// <summary>
        /// The host asks the user to confirm the project file; this stand-in keeps the ID as it is.
        /// </summary>
        protected void ConfirmProjectFileSaving(string fileName, CustomerData customerData, ref string projectID)
        {
        }
    }
}

namespace BelviLix.Plugins.ViewModels
{
    /// <summary>
    /// The signed-in customer and the addresses of its web application.
    /// </summary>
    public class CustomerData
    {
        public Guid SessionGuid { get; set; }

        public string ApplicationName { get; set; }

        public string WebApplicationUrl { get; set; }

        public string ApiUrl { get; set; }

        public string Customer { get; set; }
    }
}

namespace BelviLix.Plugins.Models
{
    /// <summary>
    /// A project of the drawing: its AHUs.
    /// </summary>
    [DataContract]
    public class AhuProject
    {
        [DataMember]
        public string ID { get; set; }

        public string SelectedAhuID { get; set; }

        [DataMember]
        public List<AhuDesign> Ahus { get; set; } = new List<AhuDesign>();

        /// <summary>
        /// Reads a project and its AHUs from XML written by a <see cref="DataContractSerializer"/>.
        /// </summary>
        public static AhuProject DeserializeAhusAndComponents(string xml, List<Type> knownTypes)
        {
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                return (AhuProject)new DataContractSerializer(typeof(AhuProject), knownTypes).ReadObject(reader);
            }
        }
    }
}

namespace BelviLix.Plugins.Models.AHU
{
    /// <summary>
    /// An AHU of the drawing.
    /// </summary>
    [DataContract]
    public class AhuDesign
    {
        [DataMember]
        public string ID { get; set; }

        [DataMember]
        public string ParentID { get; set; }

        [DataMember]
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();

        [DataMember]
        public List<AhuConnection> Connections { get; set; } = new List<AhuConnection>();

        [DataMember]
        public List<AhuDesign> Childs { get; set; } = new List<AhuDesign>();

        public CustomerData CustomerData { get; set; }

        public string Vendor { get; set; }

        /// <summary>
        /// Copies each connection's system type from the connection at the same position of the given AHU.
        /// </summary>
        public void CopyConnectionSystems(AhuDesign ahu)
        {
            for (int i = 0; i < this.Connections.Count && i < ahu.Connections.Count; i++)
            {
                this.Connections[i].SystemTypeID = ahu.Connections[i].SystemTypeID;
            }
        }

        /// <summary>
        /// The host computes the pressure-drop limits; this stand-in has none to compute.
        /// </summary>
        public void CalculateDpMinMaxLimits()
        {
        }
    }

    /// <summary>
    /// A duct connection of an AHU.
    /// </summary>
    [DataContract]
    public class AhuConnection
    {
        [DataMember]
        public string SystemTypeID { get; set; }

        [DataMember]
        public double Dp_Pa { get; set; }
    }

    /// <summary>
    /// Reads AHU properties.
    /// </summary>
    public static class PropertyExtensions
    {
        /// <summary>
        /// Gets the value under the key, or the default value when there is none.
        /// </summary>
        public static T GetPropertyValue<T>(this Dictionary<string, string> properties, string key, T defaultValue)
        {
            string value;
            if (properties == null || !properties.TryGetValue(key, out value))
            {
                return defaultValue;
            }

            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
