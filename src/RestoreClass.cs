using System.Collections.Generic;
using ProtoBuf;

namespace IxtaRo
{
    /// <summary>
    /// One restore point: the simulated time and the particle and rigid states at that time.
    /// </summary>
    [ProtoContract]
    public class RestoreClass
    {
        [ProtoMember(1)] private double m_time;
        [ProtoMember(2)] private List<FlexPartProto> m_particles;
        [ProtoMember(3)] private List<RigidBodyProto> m_rigids;

        private RestoreClass()
        {
        }

        public RestoreClass(double time, List<FlexPartProto> particles)
        {
            m_time = time;
            m_particles = particles;
            m_rigids = new List<RigidBodyProto>();
        }

        public double GetTime => m_time;
        public List<FlexPartProto> GetParticles => m_particles;
        public List<RigidBodyProto> GetRigids => m_rigids;

        /// <summary>
        /// An empty list is not written, so it reads back as null: 0 renews the particle list,
        /// 1 the rigid list.
        /// </summary>
        public void Initialise(int list)
        {
            if (list == 0)
                m_particles = new List<FlexPartProto>();
            else if (list == 1)
                m_rigids = new List<RigidBodyProto>();
        }
    }
}
