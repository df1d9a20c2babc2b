// Small working stand-in for the web configurator: the web application at the URL's root and its
// REST API under api/, in memory, answering only what the module calls. The JSON is written with
// the module's own classes, so the field names are theirs. Sign-in is a plain stand-in: the user
// is always signed in.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Xml;
using BelviLix.Plugins.Dalvivia.ConnectionModule;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using Progman.WPFAPI.Utils;

namespace Dalvivia.Configurator
{
    /// <summary>
    /// The configurator, served by an <see cref="HttpListener"/> on the URL given, e.g. "http://127.0.0.1:5080/".
    /// </summary>
    public sealed class ConfiguratorServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, RootProject> projects = new Dictionary<string, RootProject>();
        private int lastId;

        public ConfiguratorServer(string url)
        {
            this.Url = url;
            this.listener.Prefixes.Add(url);
        }

        /// <summary>
        /// Gets the address of the web application; the API is under "api/".
        /// </summary>
        public string Url { get; private set; }

        /// <summary>
        /// Starts answering requests, one at a time, on a background thread.
        /// </summary>
        public void Start()
        {
            this.listener.Start();
            new Thread(this.Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            this.listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = this.listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    this.Answer(context);
                }
                catch (Exception e)
                {
                    Send(context.Response, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message));
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string[] path = request.Url.AbsolutePath.Substring(new Uri(this.Url).AbsolutePath.Length)
                .Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            bool get = request.HttpMethod == "GET";
            if (path.Length == 0 || !path[0].Equals("api", StringComparison.OrdinalIgnoreCase))
            {
                Send(context.Response, get ? 200 : 404, "text/html", Encoding.UTF8.GetBytes(get ? this.StartPage() : string.Empty));
                return;
            }

            string resource = path.Length > 1 ? path[1].ToLowerInvariant() : string.Empty;
            string id = path.Length > 2 ? path[2] : null;
            string action = path.Length > 3 ? path[3].ToLowerInvariant() : null;
            RootProject project = null;
            Ahu unit = null;
            if (resource == "project" && id != null && !this.projects.TryGetValue(id, out project)
                || resource == "ahu" && (unit = this.FindUnit(id)) == null)
            {
                Send(context.Response, 404, "text/plain", new byte[0]);
            }
            else if (resource == "auth")
            {
                SendJson(context.Response, new { UserName = "plugin" });
            }
            else if (resource == "project" && id == null)
            {
                SendJson(context.Response, get ? (object)new AllProjects { Projects = this.projects.Values.Select(p => p.Project).ToList() } : this.NewProject());
            }
            else if (resource == "project" && action == null)
            {
                if (!get)
                {
                    Merge(project.Project.Groups[0], ReadGroup(request));
                }

                SendJson(context.Response, project);
            }
            else if (resource == "project" && action == "ahu" && !get)
            {
                unit = new Ahu { AhuId = this.NextId(), Groups = new List<Group> { new Group() } };
                project.Ahus.Add(unit);
                SendJson(context.Response, new RootProject { ProjectId = id, AhuId = unit.AhuId, Project = project.Project, Ahus = project.Ahus });
            }
            else if (resource == "project" && action == "belvilix" && get)
            {
                Send(context.Response, 200, "application/zip", Download(project));
            }
            else if (resource == "ahu")
            {
                if (!get)
                {
                    Merge(unit.Groups[0], ReadGroup(request));
                    unit.State = (int)WebCallStateEnum.Done;
                }

                SendJson(context.Response, new RootAhu { Ahu = unit });
            }
            else
            {
                Send(context.Response, 404, "text/plain", new byte[0]);
            }
        }

        private RootProject NewProject()
        {
            string id = this.NextId();
            RootProject project = new RootProject
            {
                ProjectId = id,
                Project = new Project { Id = id, Groups = new List<Group> { new Group() } },
                Ahus = new List<Ahu>()
            };
            this.projects.Add(id, project);
            return project;
        }

        private string NextId()
        {
            return (++this.lastId).ToString();
        }

        private Ahu FindUnit(string id)
        {
            return this.projects.Values.SelectMany(p => p.Ahus).FirstOrDefault(a => a.AhuId == id);
        }

        private static Group ReadGroup(HttpListenerRequest request)
        {
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return JSonSerializeUtils.DeserializeObject<Group>(reader.ReadToEnd());
            }
        }

        /// <summary>
        /// Sets each posted property on the group, replacing the one with the same key.
        /// </summary>
        private static void Merge(Group group, Group posted)
        {
            foreach (Property property in posted.Properties)
            {
                group.Properties.RemoveAll(p => p.Key == property.Key);
                group.Properties.Add(property);
            }
        }

        /// <summary>
        /// The project as the host's project file: a zip holding one XML file, one AHU a unit.
        /// </summary>
        private static byte[] Download(RootProject project)
        {
            AhuProject ahuProject = new AhuProject { ID = project.ProjectId };
            foreach (Ahu unit in project.Ahus)
            {
                ahuProject.Ahus.Add(new AhuDesign
                {
                    ID = unit.AhuId,
                    ParentID = project.ProjectId,
                    Properties = unit.Groups.SelectMany(g => g.Properties).ToDictionary(p => p.Key, p => p.Value)
                });
            }

            using (MemoryStream zip = new MemoryStream())
            {
                using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                using (XmlWriter writer = XmlWriter.Create(archive.CreateEntry(project.ProjectId + ".xml").Open(), new XmlWriterSettings { Encoding = Encoding.GetEncoding(1252) }))
                {
                    new DataContractSerializer(typeof(AhuProject)).WriteObject(writer, ahuProject);
                }

                return zip.ToArray();
            }
        }

        /// <summary>
        /// The web application's page: a link to each unit's results page.
        /// </summary>
        private string StartPage()
        {
            StringBuilder page = new StringBuilder("<html><body><h1>Configurator</h1>");
            foreach (RootProject project in this.projects.Values)
            {
                foreach (Ahu unit in project.Ahus)
                {
                    page.AppendFormat("<p><a href=\"{0}projects/{1}/unit/{2}/results\">Results of unit {2} of project {1}</a></p>", this.Url, project.ProjectId, unit.AhuId);
                }
            }

            return page.Append("</body></html>").ToString();
        }

        private static void SendJson(HttpListenerResponse response, object value)
        {
            Send(response, 200, "application/json", Encoding.UTF8.GetBytes(JSonSerializeUtils.SerializeObject(value)));
        }

        private static void Send(HttpListenerResponse response, int status, string contentType, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }
    }
}
