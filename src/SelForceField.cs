/*
 * Builds one force field from the user's input. The picked objects contribute only the union of
 * their bounding boxes, and two picked points plus a typed speed give the field's velocity vector.
 * The field goes into SimulationData.forceFieldList: it replaces a lone existing field, or is
 * added to an empty list.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace IxtaRo
{
  public class SelForceField : Command
  {
    public SelForceField()
    {
      Instance = this;
    }

    public static SelForceField Instance
    {
      get; private set;
    }

    public override string EnglishName => "SelForceFieldCommand";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
			var plugin = IxtaRoPlugIn.Instance;
			List<ForceField> forceFieldsList = plugin.SimulationData.forceFieldList;

			const ObjectType geomFilter =
				ObjectType.Brep
				| ObjectType.Extrusion
				| ObjectType.Surface
				| ObjectType.PolysrfFilter;

			GetObject go = new GetObject();
			go.SetCommandPrompt("Select surfaces or polysurfaces, it will be meshed automatically");
			go.GeometryFilter = geomFilter;
			// Whole groups are picked, objects selected before the command are kept, and the
			// selection is left alone when the prompt ends.
			go.GroupSelect = true;
			go.SubObjectSelect = false;
			go.EnableClearObjectsOnEntry(false);
			go.EnableUnselectObjectsOnExit(false);
			go.DeselectAllBeforePostSelect = false;

			GetResult getRes = go.GetMultiple(1, 300000);
			if (getRes != GetResult.Object)
			{
				return Result.Cancel;
			}

			// The box starts empty, so the first Union takes the first object's box. Passing true
			// asks for an accurate box.
			BoundingBox boxSpace = BoundingBox.Empty;
			for (int i = 0; i < go.ObjectCount; i++)
			{
				RhinoObject rObj = go.Object(i).Object();
				if (rObj != null)
				{
					rObj.Select(false);
				}
				GeometryBase gBase = rObj.Geometry;
				boxSpace.Union(gBase.GetBoundingBox(true));
			}

			Rhino.Geometry.Point3d fieldStartPt;
			Rhino.Geometry.Vector3d fieldVector;
			double speed = 16.0;
			GetPoint gp = new GetPoint();
			gp.EnableSnapToCurves(true);
			gp.SetCommandPrompt("Select the start point for the vector");
			gp.Get();
			if (gp.CommandResult() != Result.Success)
			{
				return gp.CommandResult();
			}

			fieldStartPt = gp.Point();

			gp.SetCommandPrompt("Select the end point of the vector");
			gp.Get();
			if (gp.CommandResult() != Result.Success)
			{
				return gp.CommandResult();
			}

			// Only this vector's direction is kept. For example, start (0,0,0) and end (3,4,0)
			// unitize to (0.6,0.8,0), and a speed of 10 then gives (6,8,0).
			fieldVector = gp.Point() - fieldStartPt;

			GetNumber getnumber = new GetNumber();
			getnumber.AcceptNumber(true, true);
			getnumber.SetCommandPrompt("Enter speed");
			getnumber.Get();

			if (getnumber.CommandResult() != Result.Success)
			{
				return Result.Cancel;
			}

			speed = getnumber.Number();
			fieldVector.Unitize();
			fieldVector *= speed;

			Vector3d speedVector = fieldVector;
			Plane perpPlane = Plane.WorldXY;
			ForceField newField = new ForceField(speedVector, perpPlane, boxSpace);

			// A list already holding more than one field is left as it is.
			if (forceFieldsList.Count == 1)
			{
				forceFieldsList[0] = newField;
			}
			else if (forceFieldsList.Count < 1)
			{
				forceFieldsList.Add(newField);
			}

			plugin.SimulationData.forceFieldList = forceFieldsList;
			return Result.Success;
    }
	}
}
