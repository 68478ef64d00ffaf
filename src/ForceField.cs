using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace IxtaRo
{
    public class ForceField
    {
        private Vector3d m_flowVelocity;
        public Plane m_projPlane { get; set; }
        public BoundingBox m_bbox { get; set; }

        public ForceField()
        {
            m_flowVelocity = new Vector3d();
            m_projPlane = new Plane();
            m_bbox = new BoundingBox();  
        }

        public ForceField(Vector3d flowInput, Plane planeInput, BoundingBox boxInput)
        {
            m_flowVelocity = flowInput;
            m_projPlane = planeInput;
            m_bbox = boxInput;
        }

        public void SetVelocity(Vector3d flowInput)
        {
            m_flowVelocity = flowInput;
        }

        public Vector3d GetVelocity
        {
            get { return m_flowVelocity; }
        }

        // Function to calculate the drag force:
        // 1. Find the area of the projected surface
        // 2. Calculate the drag
        // For now this has only been done for a linear flow

        public Vector3d CalculateForce(Point3d pointInput, Mesh meshInput, Vector3d travelVel, double dragCoeff)
        {
            Vector3d newForce = new Vector3d();

            // The force is zero for points outside the box, so only meshes inside the region feel
            // the flow.
            if (m_bbox.Contains(pointInput))
            {
                // Getting the projection area
                // A mesh seen edge-on has no outline and so no projected area.
                Polyline[] curveObject = meshInput.GetOutlines(m_projPlane) ?? new Polyline[0];
                List<NurbsCurve> curves = new List<NurbsCurve>();

                for (int i = 0; i < curveObject.Length; i++)
                {
                    NurbsCurve curveLocal = curveObject[i].ToNurbsCurve();
                    curves.Add(curveLocal);
                }

                Curve[] joinedOutlines = Curve.JoinCurves(curves);
                Brep projection = Brep.CreateTrimmedPlane(m_projPlane, joinedOutlines);
                double projArea = projection == null ? 0 : projection.GetArea();

                // Velocity is used linearly, not squared, and the density term is left out, so
                // dragCoeff must carry those factors. The area is in model units.
                newForce = 0.5 * dragCoeff * projArea * travelVel;
            }

            return newForce;
        }
    }
}
