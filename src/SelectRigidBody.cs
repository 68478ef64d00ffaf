using System.Collections.Generic;
using System.Numerics;

using Rhino.Commands;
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
		/// Every particle in [startIndex, endIndex) gets a rest offset from shapeCenter; an empty
		/// range yields two empty lists, and endIndex past positionList throws.
		/// </summary>
		public void CalculateRestNormals(int startIndex, int endIndex, System.Numerics.Vector4[] positionList, System.Numerics.Vector3 shapeCenter, out List<Vector3> rigidRestPositionsOut, out List<Vector4> rigidNormalsOut)
		{
			rigidRestPositionsOut = new List<Vector3>();
			rigidNormalsOut = new List<Vector4>();

			for (int i = startIndex; i < endIndex; i++)
			{
				// Example: particle (3,4,5) with centre (1,1,1) rests at (2,3,4).
				Vector3 restPos = new Vector3(
					positionList[i].X - shapeCenter.X,
					positionList[i].Y - shapeCenter.Y,
					positionList[i].Z - shapeCenter.Z);
				rigidRestPositionsOut.Add(restPos);

				// Each rest normal is the same constant, so only the positions depend on the
				// input.
				Vector4 restNormal = new Vector4(0.0f, 0.0f, 0.0f, -0.5f);
				rigidNormalsOut.Add(restNormal);
			}
		}
	}
}
