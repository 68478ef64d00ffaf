/*
 * Marks picked collision geometries for wear tracking. Collision meshes must already exist, and
 * each picked object's id must appear in the collision id list. Its meshes, matched by the "Id"
 * user string, get a "wear" user string and are written back into the mesh list by their
 * "meshIndex" string. The collected ids then go to both SimulationData and FlexGeom.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;

namespace IxtaRo
{
    public class WearCommand : Rhino.Commands.Command
	{
		private static WearCommand _instance;
		public WearCommand()
		{
			_instance = this;
		}

		public static WearCommand Instance
		{
			get { return _instance; }
		}

		public override string EnglishName
		{
			get { return "WearCommand"; }
		}

        // Run Command
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
		{
			RhinoApp.WriteLine("Select the wear geometries", EnglishName);
			IxtaRoPlugIn plugin = IxtaRoPlugIn.Instance;
			FlexGeom flexGeom = plugin.SimulationData.getGeom;
			List<Mesh> meshList = plugin.SimulationData.GetMesh;

			// With no collision meshes, no wear geometry can match, so the command stops with a
			// message.
			if (meshList.Count == 0)
			{
				Dialogs.ShowMessage("Please select collision geometries first.", "Setup error");
				return Result.Cancel;
			}

			List<string> saveGeomId = new List<string>();

			// preset object type geom filter
			const ObjectType geomFilter =
				ObjectType.Brep
				| ObjectType.Extrusion
				| ObjectType.Surface
				| ObjectType.PolysrfFilter;

			// object selection menu
			GetObject go = new GetObject();
			go.SetCommandPrompt("Select a surface or polysurface as belt wear tracking");
			go.GeometryFilter = geomFilter;
			go.GroupSelect = true;
			go.SubObjectSelect = false;
			go.EnableClearObjectsOnEntry(false);
			go.EnableUnselectObjectsOnExit(false);
			go.DeselectAllBeforePostSelect = false;
			go.GetMultiple(1, 300000);

			if (go.CommandResult() != Result.Success)
			{
				return go.CommandResult();
			}

			// ClearWearGeom runs before the ids are checked, and a Cancel below does not undo it.
			plugin.SimulationData.ClearWearGeom();
			List<string> objIds = plugin.SimulationData.GetGeomId;
			for (int i = 0; i < go.ObjectCount; i++)
			{
				RhinoObject rObj = go.Object(i).Object();
				if (rObj != null)
				{
					rObj.Select(false);
				}
				Guid objectId = rObj.Id;
				saveGeomId.Add(Convert.ToString(objectId));

				// Ids are compared as Guid strings, and the first picked object missing from the
				// list cancels the whole command.
				if (!objIds.Contains(objectId.ToString()))
                {
					Dialogs.ShowMessage("Please include the wear geometries in the collision geometry.", "Setup error");
					return Result.Cancel;
				}
				else
                {
					saveGeomId.Add(Convert.ToString(objectId));
					List<Mesh> objectMeshes = meshList.FindAll(m => m.GetUserString("Id") == Convert.ToString(objectId));

					for (int j = 0; j < objectMeshes.Count; j++)
					{
						Mesh mesh = objectMeshes[j];
						// Convert.ToString(true) stores the string "True".
						mesh.SetUserString("wear", Convert.ToString(true));
						int childMeshIndex = Convert.ToInt32(mesh.GetUserString("meshIndex"));
						// The mesh's "meshIndex" string locates its slot in meshList. For example,
						// "7" finds the entry whose meshIndex is "7", and that slot receives the
						// tagged mesh.
						int index = meshList.FindIndex(m => m.GetUserString("meshIndex") == Convert.ToString(childMeshIndex));
						meshList[index] = mesh;
					}
				}
			}

			plugin.SimulationData.SetWearGeom(saveGeomId);
			flexGeom.SetWearGeom(saveGeomId);

			return Result.Success;
		}
	}
}
