using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace IxtaRo
{
    /// <summary>
    /// Contains all information about the flow inlets for particles. 
    /// </summary>
    [Serializable]
    public class FlowInlet
    {
        /// <summary>
        /// This list is filled by the inlet command and emptied before the inlet is regenerated.
        /// </summary>
        private List<FlexPart> m_inletParticles;
        private Vector3d m_inletDirection;
        private Line m_inletArrowLine;         // The m_inletArrowLine is for display in the simulation viewport 
        private Guid m_inletGuid;
        public double m_tonnage { get; set; }
        public double m_inletBeltSpeed { get; set; }
        private int m_index;
        /// <summary>
        /// New inlets always start enabled.
        /// </summary>
        private bool m_enable;  // Check if this is an inlet we still want to use

        public FlowInlet()
        {
            m_inletParticles = new List<FlexPart>();
            m_inletDirection = new Vector3d();
            m_inletArrowLine = new Line();

            m_enable = true;
        }

        /// <summary>
        /// The particle list is kept by reference rather than copied.
        /// </summary>
        public FlowInlet(List<FlexPart> particles, Vector3d inletDirection, Line arrowLine, Guid inletId, double tonnage, double beltSpeed)
        {
            m_inletParticles = particles;
            m_inletDirection = inletDirection;
            m_inletArrowLine = arrowLine;
            m_inletGuid = inletId;
            m_tonnage = tonnage;
            m_inletBeltSpeed = beltSpeed;

            m_enable = true;
        }

        /// <summary>
        /// This function is used to set the particles that are emitted from the FlowInlet
        /// </summary>
        /// <param name="particles"> The particles to emit </param>
        public void SetInletParticles(List<FlexPart> particles)
        {
            // The list is stored as given; passing null would break AddInletParticle and
            // ClearInletParticles later.
            m_inletParticles = particles;
        }

        public void AddInletParticle(FlexPart particle)
        {
            m_inletParticles.Add(particle);
        }

        /// <summary>
        /// This function is used return the particles from the FlowInlet
        /// </summary>
        public List<FlexPart> GetParticles
        {
            get { return m_inletParticles; }
        }


        /// <summary>
        /// This function is used to set the direction of the flow that the particles are emitted
        /// </summary>
        /// <param name="inletDirection"> The direction of the flow </param>
        /// <param name="arrowLine"> The arrow line for display </param>
        /// <param name="inletId"> The ID of the inlet object </param>
        public void SetInletDirection(Vector3d inletDirection, Line arrowLine, Guid inletId)
        {
            // The guid passed here overwrites the one set by SetInletId.
            m_inletDirection = inletDirection;
            m_inletArrowLine = arrowLine;
            m_inletGuid = inletId;
        }

        /// <summary>
        /// This function is used return the projection vector
        /// </summary>
        public Vector3d GetInletDirection
        {
            get { return m_inletDirection; }
        }

        /// <summary>
        /// This function is used to return the projection arrow
        /// </summary>
        public Line GetInletArrow
        {
            get { return m_inletArrowLine; }
        }

        /// <summary>
        /// This function is used to empty out the inlet arrow
        /// </summary>
        public void ClearInletArrow()
        {
            m_inletArrowLine = new Line();
        }


        /// <summary>
        /// This function is used to set the ID of the flowInlet
        /// </summary>
        public void SetInletId (Guid inletId)
        {
            m_inletGuid = inletId;
        }

        /// <summary>
        /// This function is used return the ID of the flowInlet
        /// </summary>
        public Guid GetInletId
        {
            get { return m_inletGuid; }
        }

        public void SetTonnage (double tonnage)
        {
            m_tonnage = tonnage;
        }

        public void SetBeltSpeed (double beltSpeed)
        {
            m_inletBeltSpeed = beltSpeed;
        }

        public void SetIndex (int index)
        {
            m_index = index;
        }

        /// <summary>
        /// This function is used return the index of the FlowInlet
        /// </summary>
        public int GetIndex
        {
            get { return m_index; }
        }

        /// <summary>
        /// Only the particles are cleared; the id, direction and arrow are kept.
        /// </summary>
        public void ClearInletParticles()
        {
            m_inletParticles.Clear();
        }

        public void SetEnable (bool input)
        {
            m_enable = input;
        }

        public bool GetEnable
        {
            get { return m_enable; }
        }
    }
}
