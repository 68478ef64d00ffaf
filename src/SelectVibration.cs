/*
 * Marks one collision geometry as vibrating. After a geometry, two points, a frequency and an
 * amplitude are entered, the unit direction and both numbers are stored on the geometry entry. A
 * (frequency, amplitude) row is appended to m_vibList, and an arrow conduit shows the direction. A
 * cancelled prompt ends the command before anything is changed.
 */
using System.Numerics;

using Rhino;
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
    /// Sets one collision geometry vibrating along a picked direction.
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

		/// <summary>
		/// Fills the vibration fields of the picked geometry's entry, gives it the next row of
		/// m_vibList (frequency, amplitude) and draws its direction as an arrow.
		/// </summary>
		protected override Result RunCommand(RhinoDoc doc, RunMode mode)
		{
			var sd = IxtaRoPlugIn.Instance.SimulationData;
			Geoms geom = SelectRotation.SelectCollisionGeom(sd, "Select the collision geometry to vibrate");
			if (geom == null)
				return Result.Cancel;

			GetPoint gp = new GetPoint();
			gp.SetCommandPrompt("Select the start point of the vibration direction");
			if (gp.Get() != GetResult.Point)
				return Result.Cancel;
			Point3d start = gp.Point();

			gp.SetCommandPrompt("Select the end point of the vibration direction");
			if (gp.Get() != GetResult.Point)
				return Result.Cancel;
			Point3d end = gp.Point();

			GetNumber getNumber = new GetNumber();
			getNumber.SetCommandPrompt("Enter the frequency (Hz)");
			if (getNumber.Get() != GetResult.Number)
				return Result.Cancel;
			double frequency = getNumber.Number();

			getNumber.SetCommandPrompt("Enter the amplitude (mm)");
			if (getNumber.Get() != GetResult.Number)
				return Result.Cancel;
			double amplitude = getNumber.Number();

			// Only the direction is stored, so start (0,0,0) and end (0,0,5) give (0,0,1). The
			// amplitude comes from the typed number, not from the distance between the points.
			Vector3d direction = end - start;
			direction.Unitize();
			geom.m_vib_bool = true;
			geom.m_vibrationDir = direction;
			geom.m_frequency = frequency;
			geom.m_amplitude = amplitude;
			// The row index is read before Add, so it names the row about to be added: with two
			// rows present it is 2.
			geom.m_vibRowIndex = sd.m_vibList.Count;
			sd.m_vibList.Add(new Rhino.Geometry.Point2d(frequency, amplitude));
			geom.SetArrow(new Line(start, end));

			// The conduit is enabled and kept in m_vibrationArrowDraws so the geometry reset can
			// later switch it off.
			var arrow = new SimData.DrawArrowHeadsConduitCommon(geom.GetArrow, 20, 0.0);
			arrow.Enabled = true;
			sd.m_vibrationArrowDraws.Add(arrow);
			doc.Views.Redraw();
			return Result.Success;
		}
	}

}
