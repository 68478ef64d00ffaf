using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using ThreadingTasks = System.Threading.Tasks;
using IxtaRo.VeloxUI.Forms;
using IxtaRo.Analysis;
using IxtaRo.Analysis.Run;
using System.Drawing.Drawing2D;
using IxtaRo.VeloxLibs.Properties;

namespace IxtaRo
{
    [CommandStyle(Style.ScriptRunner)]
    public class SelectGeometryCommand : Command
    {
        /// <summary>
        /// Holds the most recently constructed instance; null until Rhino creates the command, and
        /// replaced if another instance is constructed.
        /// </summary>
        static SelectGeometryCommand _instance;
        public SelectGeometryCommand()
        {
            _instance = this;
        }
        public static SelectGeometryCommand Instance
        {
            get { return _instance; }
        }
        public override string EnglishName
        {
            get
            {
                // Rhino registers the command under this name, so renaming it breaks scripts and
                // macros that call it.
                return "SelectGeometryForPhysics";
            }
        }
    }
}
