using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IxtaRo;
using IxtaRo.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxtaRo.Tests
{
    /// <summary>
    /// A session behind the licence check: a new document, the plug-in and its commands built
    /// as Rhino builds them, and the document events that OnLoad would attach.
    /// </summary>
    public class Session
    {
        public readonly RhinoDoc Doc;
        public readonly IxtaRoPlugIn Plugin;
        public SimData Data => Plugin.SimulationData;
        public string Output = "";
        private static readonly List<Tuple<EventInfo, Delegate>> s_attached = new List<Tuple<EventInfo, Delegate>>();

        public Session(bool lease = true)
        {
            Doc = RhinoDoc.Create();
            Plugin = new IxtaRoPlugIn();
            foreach (var type in typeof(IxtaRoPlugIn).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Command)) && !t.IsAbstract))
                Activator.CreateInstance(type);
            if (lease)
                Plugin.setPluginLease(true);
            AttachDocumentEvents(Plugin);
        }

        /// <summary>
        /// Attaches the plug-in's own close, select and deselect handlers as OnLoad does.
        /// </summary>
        public static void AttachDocumentEvents(IxtaRoPlugIn plugin)
        {
            // The events are static: the handlers of an earlier session are taken off first.
            s_attached.ForEach(a => a.Item1.RemoveEventHandler(null, a.Item2));
            s_attached.Clear();
            Attach(plugin, "CloseDocument", "OnCloseDocument");
            Attach(plugin, "SelectObjects", "SelectObjectsEvent");
            Attach(plugin, "DeselectAllObjects", "DeselectAllObjectsEvent");
        }

        private static void Attach(IxtaRoPlugIn plugin, string eventName, string handlerName)
        {
            var ev = typeof(RhinoDoc).GetEvent(eventName);
            var handler = typeof(IxtaRoPlugIn).GetMethod(handlerName, BindingFlags.NonPublic | BindingFlags.Instance);
            var attached = Delegate.CreateDelegate(ev.EventHandlerType, plugin, handler);
            ev.AddEventHandler(null, attached);
            s_attached.Add(Tuple.Create(ev, attached));
        }

        /// <summary>
        /// Runs a command as typed at Rhino's command line, with the answers typed after it.
        /// </summary>
        public Result Run(string command, params string[] answers)
        {
            var output = new StringWriter();
            var stdout = Console.Out;
            Type(answers);
            Console.SetOut(output);
            try
            {
                return RhinoApp.ExecuteCommand(Doc, command);
            }
            finally
            {
                Console.SetOut(stdout);
                Output = output.ToString();
            }
        }

        /// <summary>
        /// The answers the next prompts read, one line each.
        /// </summary>
        public void Type(params string[] answers)
        {
            Console.SetIn(new StringReader(string.Join("\n", answers) + "\n"));
        }

        public Guid AddBox(double x0, double y0, double z0, double x1, double y1, double z1)
        {
            return Doc.Objects.Add(new BoundingBox(new Point3d(x0, y0, z0), new Point3d(x1, y1, z1)).ToBrep());
        }

        public MainPanelTab Panel => Application.OpenForms.OfType<MainPanelTab>().SingleOrDefault();

        /// <summary>
        /// Adds an inlet on the settings panel, which chooses it, and types its tonnage and speed.
        /// </summary>
        public FlowInlet AddInlet(double tonnage, double beltSpeed)
        {
            if (Panel == null)
                Assert.Equal(Result.Success, Run("NorleTroPanel"));
            Panel.buttonAddInlet.PerformClick();
            Panel.numTonnage.Value = (decimal)tonnage;
            Panel.numInletSpeed.Value = (decimal)beltSpeed;
            return Data.GetFlowInlets[Data.m_localInletIndex];
        }

        public void ClosePanel()
        {
            Panel?.Close();
            Application.DoEvents();
        }
    }
}
