using System;
using System.Drawing;
using ProtoBuf;
using Rhino.Geometry;

namespace IxtaRo
{
    /// <summary>
    /// The protocol-buffer form of a RigidBody; its meshes are saved beside it.
    /// </summary>
    [ProtoContract]
    public class RigidBodyProto
    {
        [ProtoMember(1)] public string Guid { get; set; }
        [ProtoMember(2)] public int Colour { get; set; }

        public RigidBody ConvertToRigidOrig(Mesh meshMoved, Mesh meshOrig)
        {
            return new RigidBody(System.Guid.Parse(Guid), Color.FromArgb(Colour), meshOrig, meshMoved);
        }
    }
}
