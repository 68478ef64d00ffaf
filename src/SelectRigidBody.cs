/*
 * Turns each picked surface or polysurface into a single mesh and records it both in the solver's
 * rigid buffer and in SimulationData's original rigids. CalculateRestNormals separately expresses
 * a slice of particle positions relative to a shape centre.
 */
using System.Collections.Generic;
using System.Numerics;

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace IxtaRo
{
	public class SelectRigidBody : Rhino.Commands.Command
	{
		private static SelectRigidBody _instance;

		public SelectRigidBody()
		{
			_instance = this;
		}

		public static SelectRigidBody Instance
		{
			get { return _instance; }
		}

		public override string EnglishName
		{
			get { return "SelectRigidBody"; }
		}

		/// <summary>
		/// Meshes each picked object into one rigid body, kept in the solver's rigid buffer, with
		/// an untouched copy kept as its original.
		/// </summary>
		protected override Result RunCommand(RhinoDoc doc, RunMode mode)
		{
			RhinoApp.WriteLine("Select the rigid bodies", EnglishName);
			var sd = IxtaRoPlugIn.Instance.SimulationData;

			GetObject go = new GetObject();
			go.SetCommandPrompt("Select surfaces or polysurfaces as rigid bodies");
			go.GeometryFilter = ObjectType.Brep | ObjectType.Extrusion | ObjectType.Surface | ObjectType.PolysrfFilter;
			go.GroupSelect = true;
			go.SubObjectSelect = false;
			// A maximum of 0 lets the user pick any number of objects.
			if (go.GetMultiple(1, 0) != GetResult.Object)
				return Result.Cancel;

			for (int i = 0; i < go.ObjectCount; i++)
			{
				RhinoObject rObj = go.Object(i).Object();
				rObj.Select(false);
				// Objects that are not breps are cast to Surface and turned into a one-face brep.
				Brep brep = rObj.Geometry as Brep ?? Brep.CreateFromSurface((Surface)rObj.Geometry);
				Mesh mesh = new Mesh();
				// CreateFromBrep returns one mesh per brep face, and appending them yields one
				// mesh per object.
				foreach (Mesh face in Mesh.CreateFromBrep(brep, MeshingParameters.Default))
					mesh.Append(face);

				var colour = rObj.Attributes.ObjectColor;
				FlexClass.FlexBuffers.rigids.Add(new RigidBody(rObj.Id, colour, mesh, mesh.DuplicateMesh()));
				// The originals entry holds its own duplicates, so edits to the buffer's mesh do
				// not reach it.
				sd.GetOrigRigids.Add(new RigidBody(rObj.Id, colour, mesh.DuplicateMesh(), mesh.DuplicateMesh()));
			}

			return Result.Success;
		}

		/// <summary>
		/// Covers indices from startIndex up to, but not including, endIndex. Each rest position is
		/// the particle position minus shapeCenter with W dropped, so (3,4,5,w) with centre (1,1,1)
		/// gives (2,3,4). Every normal is the fixed (0,0,0,-0.5), and an empty range returns two
		/// empty lists.
		/// </summary>
		public void CalculateRestNormals(int startIndex, int endIndex, System.Numerics.Vector4[] positionList, System.Numerics.Vector3 shapeCenter, out List<Vector3> rigidRestPositionsOut, out List<Vector4> rigidNormalsOut)
		{
			rigidRestPositionsOut = new List<Vector3>();
			rigidNormalsOut = new List<Vector4>();

			for (int i = startIndex; i < endIndex; i++)
			{
				Vector3 restPos = new Vector3(
					positionList[i].X - shapeCenter.X,
					positionList[i].Y - shapeCenter.Y,
					positionList[i].Z - shapeCenter.Z);
				rigidRestPositionsOut.Add(restPos);

				Vector4 restNormal = new Vector4(0.0f, 0.0f, 0.0f, -0.5f);
				rigidNormalsOut.Add(restNormal);
			}
		}
	}
}
