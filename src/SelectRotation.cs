using System.Numerics;

using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.DocObjects;

namespace IxtaRo
{
    /// <summary>
    /// Sets one collision geometry rotating about an axis through a picked centre.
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

		/// <summary>
		/// Fills the motion fields of the picked geometry's entry, gives it the next row of
		/// m_rotList (its speed) and draws its axis as an arrow.
		/// </summary>
		protected override Result RunCommand(RhinoDoc doc, RunMode mode)
		{
			var sd = IxtaRoPlugIn.Instance.SimulationData;
			Geoms geom = SelectCollisionGeom(sd, "Select the collision geometry to rotate");
			if (geom == null)
				return Result.Cancel;

			GetPoint gp = new GetPoint();
			gp.SetCommandPrompt("Select the centre of rotation");
			if (gp.Get() != GetResult.Point)
				return Result.Cancel;
			Point3d centre = gp.Point();

			gp.SetCommandPrompt("Select a point on the rotation axis");
			if (gp.Get() != GetResult.Point)
				return Result.Cancel;
			Point3d axisPoint = gp.Point();

			GetNumber getSpeed = new GetNumber();
			getSpeed.SetCommandPrompt("Enter the rotational speed");
			if (getSpeed.Get() != GetResult.Number)
				return Result.Cancel;

			Vector3d axis = axisPoint - centre;
			axis.Unitize();
			geom.m_rot_bool = true;
			geom.m_rotCenter = centre;
			geom.m_rotationAxis = axis;
			geom.m_rotationalSpeed = getSpeed.Number();
			geom.m_rotRadius = geom.m_shapeCenter.DistanceTo(centre);
			geom.m_rotRowIndex = sd.m_rotList.Count;
			sd.m_rotList.Add(geom.m_rotationalSpeed);
			geom.SetArrow(new Line(centre, axisPoint));

			var arrow = new SimData.DrawArrowHeadsConduitCommon(geom.GetArrow, 20, 0.0);
			arrow.Enabled = true;
			sd.m_rotationArrowDraws.Add(arrow);
			doc.Views.Redraw();
			return Result.Success;
		}

		/// <summary>
		/// Picks one object and returns its collision-geometry entry, or null when nothing or an
		/// object outside the collision geometry is picked.
		/// </summary>
		internal static Geoms SelectCollisionGeom(SimData sd, string prompt)
		{
			GetObject go = new GetObject();
			go.SetCommandPrompt(prompt);
			go.GeometryFilter = ObjectType.Brep | ObjectType.Extrusion | ObjectType.Surface | ObjectType.PolysrfFilter;
			if (go.Get() != GetResult.Object)
				return null;
			RhinoObject rObj = go.Object(0).Object();
			rObj.Select(false);
			Geoms geom = sd.GetAllGeoms.Find(g => g.m_guid == rObj.Id);
			if (geom == null)
				Rhino.UI.Dialogs.ShowMessage("Please select one of the collision geometries.", "Setup error");
			return geom;
		}
	}
}
