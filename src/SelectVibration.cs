using System.Numerics;

using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;


namespace IxtaRo
{
    /// <summary>
    /// Command registered as SelectVibration; it holds only its name and the shared instance.
    /// </summary>
    public class SelectVibration : Rhino.Commands.Command
	{
		private static SelectVibration _instance;

		public SelectVibration()
		{
			_instance = this;
		}

		public static SelectVibration Instance
		{
			get { return _instance; }
		}

		public override string EnglishName
		{
			get { return "SelectVibration"; }
		}
	}

}
