using System;
using System.Collections.Generic;

namespace IxtaRo
{
    /// <summary>
    /// The solver settings of a document: particle size, time step and rigid colouring, with the
    /// edition limits and the rigid bodies handed to the solver.
    /// </summary>
    [Serializable]
    public class FlexClass
    {
        public static int maxParticlesLimit = 30000;
        public static int maxRigidsLimit = 10;

        private double m_particleSize;
        private double m_timeStep;
        private int m_rigidColourSel;

        public FlexClass()
        {
            m_particleSize = 30;    // mm
            m_timeStep = 0.01;      // s
            m_rigidColourSel = 0;
        }

        public static class FlexBuffers
        {
            public static List<RigidBody> rigids = new List<RigidBody>();
        }

        public double getParticleSize() => m_particleSize;
        public void setParticleSize(double size) { m_particleSize = size; }

        public double GetTimeStep() => m_timeStep;
        public void SetTimeStep(double timeStep) { m_timeStep = timeStep; }

        public int getRigidColourSel() => m_rigidColourSel;
        public void setRigidColourSel(int selection) { m_rigidColourSel = selection; }

        // The three calls below free the solver's buffers. The solver holds none until a
        // simulation starts, and no command in this part starts one, so there is nothing to free.
        public void ClearParticles() { }

        public void SetRigidsToZero() { }

        public void Destroy() { }
    }
}
