/*
 * Holds the state of one particle in plain mutable members and turns it into a FlexPartProto for
 * saving. FlexPartProto.ConvertToFlexPart builds a FlexPart back from the same eleven values, so a
 * round trip through the two classes gives back equal members.
 */
using System;
using Rhino.Geometry;

namespace IxtaRo
{
    /// <summary>
    /// One particle: its position (mm), velocity (mm/s) and solver flags.
    /// </summary>
    [Serializable]
    public class FlexPart
    {
        public Point3d Position { get; set; }
        public Vector3d Velocity { get; set; }
        public int m_type;
        public bool m_isInlet;
        public int m_family;
        public double m_invMass;
        public bool m_showSphere;

        public FlexPart(Point3d position, Vector3d velocity, int type, bool isInlet, int family, double invMass, bool showSphere)
        {
            Position = position;
            Velocity = velocity;
            m_type = type;
            m_isInlet = isInlet;
            m_family = family;
            m_invMass = invMass;
            m_showSphere = showSphere;
        }

        /// <summary>
        /// Splits the Point3d and Vector3d into three coordinates each, because the proto form
        /// holds only scalars. Both are structs, so the proto gets copies of the values.
        /// </summary>
        public FlexPartProto ConvertToFlexPartProto()
        {
            return new FlexPartProto
            {
                X = Position.X, Y = Position.Y, Z = Position.Z,
                VX = Velocity.X, VY = Velocity.Y, VZ = Velocity.Z,
                Type = m_type, IsInlet = m_isInlet, Family = m_family, InvMass = m_invMass, ShowSphere = m_showSphere
            };
        }
    }
}
