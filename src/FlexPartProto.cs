/*
 * Carries a particle's state as numbered scalar fields that protocol-buffer serialization can
 * write, and rebuilds a FlexPart from them.
 */
using ProtoBuf;
using Rhino.Geometry;

namespace IxtaRo
{
    /// <summary>
    /// The protocol-buffer form of a FlexPart, used for documents and restore points.
    /// </summary>
    [ProtoContract]
    public class FlexPartProto
    {
        /// <summary>
        /// The ProtoMember numbers are written to the stream, not the property names, so data saved
        /// earlier reads back only while each number keeps its meaning.
        /// </summary>
        [ProtoMember(1)] public double X { get; set; }
        [ProtoMember(2)] public double Y { get; set; }
        [ProtoMember(3)] public double Z { get; set; }
        [ProtoMember(4)] public double VX { get; set; }
        [ProtoMember(5)] public double VY { get; set; }
        [ProtoMember(6)] public double VZ { get; set; }
        [ProtoMember(7)] public int Type { get; set; }
        [ProtoMember(8)] public bool IsInlet { get; set; }
        [ProtoMember(9)] public int Family { get; set; }
        [ProtoMember(10)] public double InvMass { get; set; }
        [ProtoMember(11)] public bool ShowSphere { get; set; }

        public FlexPart ConvertToFlexPart()
        {
            return new FlexPart(new Point3d(X, Y, Z), new Vector3d(VX, VY, VZ), Type, IsInlet, Family, InvMass, ShowSphere);
        }
    }
}
