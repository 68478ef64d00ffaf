// Stand-in for Rhino (RhinoCommon): commands and the command line. Prompts go to standard output;
// each answer is one line read from Console.In at call time. An empty or unparsable line, or the
// end of input, cancels.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;

namespace Rhino
{
    public static class RhinoApp
    {
        public static void WriteLine(string message) => Console.Out.WriteLine(message);
        public static void WriteLine(string format, object arg0) => Console.Out.WriteLine(string.Format(format, arg0));
        /// <summary>
        /// An empty body in this stub; Rhino moves focus to its main window.
        /// </summary>
        public static void SetFocusToMainWindow(RhinoDoc doc) { }
        public static Result ExecuteCommand(RhinoDoc document, string commandName)
        {
            var command = Command.Find(commandName);
            if (command == null)
            {
                WriteLine("Unknown command: " + commandName);
                return Result.UnknownCommand;
            }
            return command.Run(document);
        }
        // Runs the command named by the script's first word (leading '!', '_' or '-' dropped) on
        // the active document; false when no command has that name.
        public static bool RunScript(string script, bool echo)
        {
            // Only the first word is run and echo is ignored, unlike Rhino, which runs the whole
            // script as command-line input.
            var name = (script ?? "").Trim().TrimStart('!', '_', '-').Split(' ')[0];
            if (Command.Find(name) == null) return false;
            ExecuteCommand(RhinoDoc.ActiveDoc, name);
            return true;
        }
    }
}

namespace Rhino.Commands
{
    public enum Result { Success, Cancel, Nothing, Failure, UnknownCommand }
    public enum RunMode { Interactive, Scripted }

    [Flags]
    public enum Style { None = 0, Hidden = 1, ScriptRunner = 2, Transparent = 4 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CommandStyleAttribute : Attribute
    {
        public CommandStyleAttribute(Style styles) { Styles = styles; }
        public Style Styles { get; }
    }

    // A command registers itself under its EnglishName when constructed (a later one with the
    // same name replaces the earlier).
    public abstract class Command
    {
        static readonly Dictionary<string, Command> registered = new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);
        protected Command() { lock (registered) registered[EnglishName] = this; }
        public abstract string EnglishName { get; }
        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);
        internal Result Run(RhinoDoc doc) => RunCommand(doc, RunMode.Interactive);
        internal static Command Find(string name)
        {
            lock (registered) return name != null && registered.TryGetValue(name, out var c) ? c : null;
        }
    }
}

namespace Rhino.Input
{
    public enum GetResult { NoResult, Cancel, Nothing, Option, Number, Color, Undo, Miss, Point, Object, String }
}

namespace Rhino.Input.Custom
{
    public abstract class GetBaseClass
    {
        string prompt = "";
        GetResult result = GetResult.NoResult;
        public void SetCommandPrompt(string prompt) => this.prompt = prompt;
        public Result CommandResult() => result == GetResult.Cancel || result == GetResult.NoResult ? Result.Cancel : Result.Success;
        internal GetResult Ask(Func<string, bool> parse, GetResult success)
        {
            Console.Out.WriteLine(prompt);
            var line = Console.In.ReadLine();
            return result = !string.IsNullOrWhiteSpace(line) && parse(line.Trim()) ? success : GetResult.Cancel;
        }
        internal static bool Number(string s, out double d) => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
    }

    public class GetPoint : GetBaseClass
    {
        Point3d point;
        /// <summary>
        /// Ignored in this stub; in Rhino it turns snapping to curves on or off.
        /// </summary>
        public void EnableSnapToCurves(bool enable) { }
        public GetResult Get() => Get(false);
        // "x,y,z" (or "x,y" on the world XY plane).
        public GetResult Get(bool onMouseUp) => Ask(s =>
        {
            var c = s.Split(',');
            var v = new double[3];
            for (int i = 0; i < c.Length; i++) if (c.Length < 2 || c.Length > 3 || !Number(c[i].Trim(), out v[i])) return false;
            point = new Point3d(v[0], v[1], v[2]);
            return true;
        }, GetResult.Point);
        public Point3d Point() => point;
    }

    public class GetInteger : GetBaseClass
    {
        int number;
        public void AcceptNumber(bool enable, bool acceptZero) { }
        public GetResult Get() => Ask(s => int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out number), GetResult.Number);
        public int Number() => number;
    }

    public class GetNumber : GetBaseClass
    {
        double number;
        public void AcceptNumber(bool enable, bool acceptZero) { }
        public GetResult Get() => Ask(s => Number(s, out number), GetResult.Number);
        public double Number() => number;
    }

    // Reads object ids (Guid strings separated by spaces) and keeps those of the active document
    // whose geometry passes GeometryFilter.
    public class GetObject : GetBaseClass
    {
        readonly List<ObjRef> picked = new List<ObjRef>();
        public ObjectType GeometryFilter { get; set; }
        public bool GroupSelect { get; set; }
        public bool SubObjectSelect { get; set; }
        public bool DeselectAllBeforePostSelect { get; set; }
        /// <summary>
        /// Both calls are ignored in this stub, which keeps no selection state; Rhino clears the
        /// selection on entry or unselects the picked objects on exit, as set.
        /// </summary>
        public void EnableClearObjectsOnEntry(bool enable) { }
        public void EnableUnselectObjectsOnExit(bool enable) { }
        public int ObjectCount => picked.Count;
        public ObjRef Object(int index) => picked[index];
        public GetResult Get() => GetMultiple(1, 1);
        public GetResult GetMultiple(int minimumNumber, int maximumNumber)
        {
            picked.Clear();
            var r = Ask(line =>
            {
                foreach (var token in line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (!Guid.TryParse(token, out var id)) return false;
                    var obj = RhinoDoc.ActiveDoc?.Objects.FindId(id);
                    if (obj == null) Console.Out.WriteLine("No object " + id + " in the document: left out.");
                    else if (!Passes(obj)) Console.Out.WriteLine("Object " + id + " is not of the kind asked for: left out.");
                    else if ((maximumNumber <= 0 || picked.Count < maximumNumber) && picked.All(p => p.ObjectId != id)) picked.Add(new ObjRef(obj));
                }
                return picked.Count >= Math.Max(1, minimumNumber);
            }, GetResult.Object);
            if (r != GetResult.Object) picked.Clear();
            return r;
        }
        bool Passes(RhinoObject obj)
        {
            if (GeometryFilter == ObjectType.AnyObject) return true;
            var kinds = obj.Geometry is Brep ? ObjectType.Brep | ObjectType.PolysrfFilter | ObjectType.Surface : obj.ObjectType;
            return (GeometryFilter & kinds) != 0;
        }
    }
}
