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
			List<Mesh> meshList_ = plugin.SimulationData.GetMesh; ;

			// Wear surfaces must be a subset of collision geometry, so none can be marked before
			// collision meshes exist.
			if (meshList_.Count == 0)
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
			GetObject geom_ = new GetObject();
			geom_.SetCommandPrompt("Select a surface or polysurface as belt wear tracking");
			geom_.GeometryFilter = geomFilter;
			geom_.GroupSelect = true;
			geom_.SubObjectSelect = false;
			geom_.EnableClearObjectsOnEntry(false);
			geom_.EnableUnselectObjectsOnExit(false);
			geom_.DeselectAllBeforePostSelect = false;
			GetResult geomRes_ = geom_.GetMultiple(1, 300000);

			if (geom_.CommandResult() != Result.Success)
			{
				return geom_.CommandResult();
			}

			// Earlier wear geometry is cleared before checking, so a rejected pick leaves none
			// set.
			plugin.SimulationData.ClearWearGeom();
			List<string> ObjIds = plugin.SimulationData.GetGeomId;
			for (int i = 0; i < geom_.ObjectCount; i++)
			{
				RhinoObject rObj = geom_.Object(i).Object();
				if (rObj != null)
				{
					rObj.Select(false);
				}
				Guid objectId = rObj.Id;
				// Each valid id is added here and again below, so it appears twice in the saved
				// list.
				saveGeomId.Add(Convert.ToString(objectId));

				// Any picked object outside the collision geometry cancels the whole command.
				if (!ObjIds.Contains(objectId.ToString()))
                {
					Dialogs.ShowMessage("Please include the wear geometries in the collision geometry.", "Setup error");
					return Result.Cancel;
				}
				else
                {
					saveGeomId.Add(Convert.ToString(objectId));
					// One object may have been meshed into several meshes, all tagged with its id.
					List<Mesh> tmpList = meshList_.FindAll(m => m.GetUserString("Id") == Convert.ToString(objectId));

					for (int i_mesh_ = 0; i_mesh_ < tmpList.Count; i_mesh_++)
					{
						Mesh mesh_ = tmpList[i_mesh_];
						mesh_.SetUserString("wear", Convert.ToString(true));
						int ChildMeshIndex = Convert.ToInt32(mesh_.GetUserString("meshIndex"));
						// The tagged mesh is written back at the slot whose meshIndex matches.
						int index = meshList_.FindIndex(m => m.GetUserString("meshIndex") == Convert.ToString(ChildMeshIndex));
						meshList_[index] = mesh_;
					}
				}
			}

			plugin.SimulationData.SetWearGeom(saveGeomId);
			flexGeom.SetWearGeom(saveGeomId);

			return Result.Success;
		}
	}
}
