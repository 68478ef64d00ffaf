using System;
using System.Drawing;
using Rhino.Geometry;

namespace IxtaRo
{
    /// <summary>
    /// A rigid body picked from the document: its original mesh, the mesh as moved by the
    /// simulation, the id of its Rhino object and its colour.
    /// </summary>
    public class RigidBody
    {
        public Guid m_guid;
        public Color m_originalRigidColour;
        public Mesh MeshOrig { get; set; }
        public Mesh MeshMoved { get; set; }

        public RigidBody(Guid guid, Color colour, Mesh meshOrig, Mesh meshMoved)
        {
            m_guid = guid;
            m_originalRigidColour = colour;
            MeshOrig = meshOrig;
            MeshMoved = meshMoved;
        }

        public Mesh GetMovedMesh => MeshMoved;

        public Point3d GetShapeCenterPoint()
        {
            return MeshMoved.GetBoundingBox(true).Center;
        }

        public RigidBodyProto ConvertToProto()
        {
            return new RigidBodyProto { Guid = m_guid.ToString(), Colour = m_originalRigidColour.ToArgb() };
        }
    }
}
