using System.Numerics;

using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.DocObjects;

namespace IxtaRo
{
    /// <summary>
    /// Command registered as SelectRotation, with no behaviour of its own.
    /// </summary>
    public class SelectRotation : Rhino.Commands.Command
	{
		private static SelectRotation _instance;

		public SelectRotation()
		{
			_instance = this;
		}

		public static SelectRotation Instance
		{
			get { return _instance; }
		}

		public override string EnglishName
		{
			get { return "SelectRotation"; }
		}
	}
}
