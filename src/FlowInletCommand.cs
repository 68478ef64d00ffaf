/*
 * Builds the particle injection inlet for the currently selected flow inlet. It checks tonnage,
 * belt speed and bulk density, asks for a shape option and two points, and draws either an
 * arc-topped or a rectangular planar region on that chord. The region's height is adjusted until
 * its area matches a target cross-section derived from the flow. The region is added as a Brep on
 * its own layer, replacing any earlier one. A staggered grid of particles clipped to its outline
 * is stored on the inlet, first as a flat layer and then as 19 further layers stepped along the
 * plane normal and dropped under gravity. Finally the inlet arrow conduit is replaced and the
 * edited inlet is written back into the simulation data.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using System.Collections.Generic;
using System.Linq;

using static IxtaRo.SimData;
using System.Drawing;


namespace IxtaRo
{
    [CommandStyle(Style.ScriptRunner)]
    public class FlowInletCommand : Command
    {
        static FlowInletCommand _instance;
        public FlowInletCommand()
        {
            _instance = this;
        }

        ///<summary>The only instance of the FlowInletCommand command.</summary>
        public static FlowInletCommand Instance
        {
            get { return _instance; }
        }

        public override string EnglishName
        {
            get { return "ChuteInlet"; }
        }

        /// <summary>
        /// Returns Failure on a setup error and passes through any non-success result from the
        /// prompts; nothing is added to the document until the area search has finished.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            RhinoApp.WriteLine("This command will generate the particle injection inlet", EnglishName);
            var plugin = IxtaRoPlugIn.Instance;

            var inletHandle = Guid.Empty;
            int projection = 1;
            List<Vector3d> startVelocity = new List<Vector3d>();
            List<NurbsCurve> curves = new List<NurbsCurve>();

            var P0 = new Point3d();
            var P1 = new Point3d();
            var P2 = new Point3d();

            // get option to choose parabolic option or rectangular option
            int inletIndex = plugin.SimulationData.m_localInletIndex;
            // A negative index means no inlet is selected; the chosen FlowInlet is edited in place
            // and written back with SetFlowInlet at the end.
            List<FlowInlet> flowInlets = plugin.SimulationData.GetFlowInlets;
            FlowInlet spout = new FlowInlet();
            
            if (inletIndex > -1) {spout = flowInlets[inletIndex];}
            else
                {
                    
                    Dialogs.ShowMessage("Something's gone wrong", "Setup error");
                    return Result.Failure;
                }
            double tonnage = spout.m_tonnage;
            // Scaled by 1000 into the same units as the geometry; dischCut multiplies by 0.001
            // again to undo this.
            double beltSpeed = spout.m_inletBeltSpeed * 1000d;
            double simBulkDensity = plugin.SimulationData.m_bulkDensity;
            // A stored bulk density of 0 falls back to 1800, so the area calculation never divides
            // by zero.
            if (simBulkDensity == 0) { simBulkDensity = 1800d; }

            double cdImpact = 60.0;
            // For example the default 1800 gives a particle density of 3000, which sets the
            // per-particle mass used for the particle cap.
            double particleDensity = simBulkDensity / 0.6;
            double particleSize = plugin.SimulationData.getParticleSize();

            // Both values must be non-zero: tonnage sets the target area, and belt speed is a
            // divisor in that area and in the layer travel times.
            if (tonnage == 0 || beltSpeed == 0)
            {
                Dialogs.ShowMessage("Please set the tonnage and belt speed.", "Setup error");
                return Result.Failure;
            }
               

            GetInteger getOption = new GetInteger();
            getOption.AcceptNumber(true, true);
            RhinoApp.SetFocusToMainWindow(doc);
            getOption.SetCommandPrompt("Set Option 0 for Parabolic Inlet; 1 for Rectangular Inlet");
            getOption.Get();
            if (getOption.CommandResult() != Result.Success)
                return getOption.CommandResult();
            // Only 0 (arc-topped) and 1 (rectangular) are accepted; anything else ends the command
            // with Failure.
            projection = getOption.Number();

            if (projection > 1 || projection < 0) {
                Dialogs.ShowMessage("Invalid options, please try again.", "Options error");
                return Result.Failure;
            }

            RhinoApp.SetFocusToMainWindow(doc);
            Rhino.Input.Custom.GetPoint getPoint = new Rhino.Input.Custom.GetPoint();
            getPoint.EnableSnapToCurves(true);
            getPoint.SetCommandPrompt("Select start point of the inlet");
            getPoint.Get(false);

            if (getPoint.CommandResult() != Rhino.Commands.Result.Success)
                return getPoint.CommandResult();
            P0 = getPoint.Point();

            getPoint.SetCommandPrompt("Select the end point of the inlet");
            getPoint.Get();

            if (getPoint.CommandResult() != Rhino.Commands.Result.Success)
                return getPoint.CommandResult();
            P1 = getPoint.Point();

            // Coincident or near-coincident picks give a chord of about zero length with no area
            // to fit, so they are rejected.
            LineCurve line = new LineCurve(P0, P1);
            if (!line.IsValid || line.GetLength() <= 1E-8)
            {
                Dialogs.ShowMessage("Please select the points again.", "Setup error");
                return Result.Failure;
            }
            
            Vector3d startVelLine = P1 - P0;
            Vector3d upAxis = new Vector3d();

            NurbsCurve c = NurbsCurve.CreateFromArc(new Arc());
            double t = 0;
            Point3d P0P = new Point3d();
            Point3d P1P = new Point3d();
            

            Curve[] cu;
            if (projection == 0)
            {
                //parabolic outlet, start point painted then mid-point to end point painted in parabolic arc
                t = startVelLine.Length / 2;
                // t is half the chord, and the starting rise is t·tan 60°: a 1000 mm chord gives t
                // = 500 and a rise of about 866 mm above its midpoint.
                var height = t * Math.Tan(cdImpact * Math.PI / 180);

                // bisect line, get mid point
                P2 = line.PointAtLength(t);
                double dir = 1.0d;

                // The rise is added in world Z only, so P2 must end up off the chord line for the
                // plane built from P0, P1 and P2 to be valid.
                P2.Z += height * dir;
                upAxis = P2 - P0;

                // Arc(start, tangent, end) uses P0→P2 as the tangent at P0, so a higher P2 gives a
                // steeper start and a fuller arc; the chord closes the outline.
                c = NurbsCurve.CreateFromArc(new Arc(P0, upAxis, P1));
                curves.Add(c);
                curves.Add(line.ToNurbsCurve());
            }
            else if (projection == 1)
            {
                //rectangular outlet, start and end points raised vertically and joined by a top line
                t = startVelLine.Length / 2;
                // The rectangle starts with a height of half the chord, e.g. 1000 × 500 mm, which
                // is 0.5 m².
                var height = t;

                // bisect line, get mid point
                P2 = line.PointAtLength(t);

                P0P = P0;
                P0P.Z += height;

                P1P = P1;
                P1P.Z += height;
                var zLine = new LineCurve(P0, P1);
                var parallelLine1 = new LineCurve(P0, P0P);
                var parallelLine2 = new LineCurve(P0P, P1P);
                var parallelLine3 = new LineCurve(P1, P1P);

                curves.Add(zLine.ToNurbsCurve());
                curves.Add(parallelLine1.ToNurbsCurve());
                curves.Add(parallelLine2.ToNurbsCurve());
                curves.Add(parallelLine3.ToNurbsCurve());
            }
            // The pieces are joined into one closed loop; cu[0] is that loop and serves as both
            // the trimming boundary and the containment test for particles.
            cu = Curve.JoinCurves(curves);

            // do boundary shoot calculation
            double dischCut = tonnage * 1000 / 3600 / (beltSpeed * 0.001) / simBulkDensity;
            double sinImpact = Math.Sin(cdImpact * Math.PI / 180);
            Plane inletPlane = new Plane();

            // various logic for interpolation of flow projection
            if (projection == 0)
            {
                // The plane has its origin at P0, its X axis toward P1 and its third point in its
                // XY plane; if that point lies on the chord line, as with a vertical chord, the
                // plane is invalid and the command returns Failure without a message.
                inletPlane = new Plane(P0, P1, P2);
                if (!inletPlane.IsValid)
                {
                    return Rhino.Commands.Result.Failure;
                }
            }
            else if (projection == 1)
            {
                inletPlane = new Plane(P0, P1, P0P);
                if (!inletPlane.IsValid)
                {
                    return Rhino.Commands.Result.Failure;
                }
            }

            // GetArea is in document units squared and 1e-6 turns mm² into m², so curveDischCut is
            // the signed area still missing.
            Brep breps = Brep.CreateTrimmedPlane(inletPlane, cu);
            double curveArea = breps.GetArea() * 1.0E-06;
            double err = 0.0001;
            double curveDischCut = dischCut - curveArea;
            if (projection == 0)
            {
                // This is a proportional search until the area error is within 1e-4 m². Each mm
                // of height adds at most 2/3 t mm² of area, so a step of the error over that rate
                // never overshoots. An arc holds at most a half circle, so a chord too short for
                // the flow never converges and is refused after 1000 passes.
                int passes = 0;
                while (Math.Abs(curveDischCut) > err)
                {
                    if (++passes > 1000)
                    {
                        Dialogs.ShowMessage("Please select the points again.", "Setup error");
                        return Result.Failure;
                    }
                    P2.Z += curveDischCut * 1.0E06 * 1.5 / t;
                    upAxis = P2 - P0;

                    c = NurbsCurve.CreateFromArc(new Arc(P0, upAxis, P1));
                    curves.Clear();
                    curves.Add(c);

                    curves.Add(line.ToNurbsCurve());

                    cu = Curve.JoinCurves(curves);
                    inletPlane = new Plane(P0, P1, P2);
                    breps = Brep.CreateTrimmedPlane(inletPlane, cu);

                    curveArea = breps.GetArea() * 1.0E-06;

                    curveDischCut = dischCut - curveArea;
                }
            }
            else if (projection == 1)
            {
                // Worked example: a 1000 mm chord starting at 0.5 m² with a 0.278 m² target has an
                // error of −0.222 m², a step of −222 mm and a final height of about 278 mm.
                while (Math.Abs(curveDischCut) > err)
                {
                    // Both top corners move by the same amount, so the top edge stays parallel to
                    // the base chord. The area changes by the chord (2t) per mm of height, so this
                    // step meets the flow in one pass.
                    P0P.Z += curveDischCut * 1.0E06 / (2 * t);
                    P1P.Z += curveDischCut * 1.0E06 / (2 * t);
                    var zLine = new LineCurve(P0, P1);
                    var parallelLine1 = new LineCurve(P0, P0P);
                    var parallelLine2 = new LineCurve(P0P, P1P);
                    var parallelLine3 = new LineCurve(P1, P1P);

                    curves.Clear();
                    curves.Add(zLine.ToNurbsCurve());
                    curves.Add(parallelLine1.ToNurbsCurve());
                    curves.Add(parallelLine2.ToNurbsCurve());
                    curves.Add(parallelLine3.ToNurbsCurve());

                    cu = Curve.JoinCurves(curves);
                    inletPlane = new Plane(P0, P1, P0P);
                    breps = Brep.CreateTrimmedPlane(inletPlane, cu);

                    curveArea = breps.GetArea() * 1.0E-06;

                    curveDischCut = dischCut - curveArea;
                }
            }

            // Rerunning on an inlet that already has a region deletes the old Brep and its
            // particles first, so each inlet keeps one region and one particle set.
            inletHandle = spout.GetInletId;
            if (Guid.Empty != inletHandle)
            {
                doc.Objects.Delete(inletHandle, true);
                spout.ClearInletParticles();
            }
            inletHandle = doc.Objects.Add(breps);

            spout.SetInletId(inletHandle);
            string layerN = "NorleTro_inlet";
            // FindName returns null when the layer does not exist; it is then created in black and
            // its index used.
            Layer layer = doc.Layers.FindName(layerN);
            int newIndex = 0;
            if (null == layer)
            {
                newIndex = doc.Layers.Add(layerN, System.Drawing.Color.Black);
            }
            else
            {
                newIndex = layer.Index;
            }

            // The layer is set after adding, so the object is looked up by id and its attributes
            // committed.
            RhinoObject obj = doc.Objects.FindId(inletHandle);
            obj.Attributes.LayerIndex = newIndex;
            obj.CommitChanges();

            //PROJECT EMISSION

            double dX = P0.X - inletPlane.OriginX;
            double dZ = P0.Z - inletPlane.OriginZ;

            double xx, zz;
            // 120 × 120 candidate positions form a triangular packing: even rows are shifted by
            // half a particle, and rows are sin 60° × size apart; only those inside the outline
            // are kept.
            int particleMesh = 120;
            double spacing = particleSize * 1.2;
            double velocity = beltSpeed;

            double gridX = 1;
            double gridY = 0;

            // Half a particle times tan 30°, e.g. 2.89 for a 10 mm particle; odd layers below are
            // shifted by this in plane Y and by half a particle in X.
            double wi = 0.5 * particleSize * Math.Tan(Math.PI / 6);

            Vector3d deltaVector = new Vector3d(0, 0, 0);
            // The solver time step converts the mass flow into the number of particles allowed.
            double timeStep = plugin.SimulationData.getFlex.GetTimeStep();
            int particleCounter = 0;

            // This is sphere volume in m³ times the particle density: the mass of one particle.
            // maxParticleCount is then (kg/s × time step) / that mass.
            double partMass = 4.0 * (Math.PI / 3.0) * Math.Pow(particleSize * 0.001 * 0.5, 3) * particleDensity;
            // For example a 10 mm particle at density 3000 weighs about 0.00157 kg; a tonnage of
            // 3600 with a time step of 0.01 allows about 1000 × 0.01 / 0.00157 ≈ 6366 particles.
            int maxParticleCount = Convert.ToInt32(tonnage / 3.6 * timeStep / partMass);

            // Particles start with this velocity along the plane normal at the scaled belt speed;
            // later layers add a downward Z part to it.
            deltaVector = inletPlane.ZAxis;
            deltaVector.Unitize();
            deltaVector *= velocity;
            startVelocity.Add(deltaVector);
            Vector3d inletD = inletPlane.ZAxis;
            inletD.Unitize();
            Transform xformMirror = Transform.Mirror(P2, inletD);

            // This first flat layer is added without checking maxParticleCount, but its count
            // still feeds the cap applied to the layers that follow.
            for (int i = 0; i < particleMesh; i++)
            {
                for (int j = 0; j < particleMesh; j++)
                {
                    xx = dX;
                    zz = dZ;

                    if (i % 2 == 0)
                    {
                        gridX = xx + (0.5 * particleSize) + (j * particleSize);
                    }
                    else
                    {
                        gridX = xx + (1.0 * j * particleSize);
                    }

                    gridY = zz + (1.0 * i * (Math.Sin(Math.PI / 3.0) * particleSize));

                    Point3d pt = inletPlane.PointAt(gridX, gridY);

                    // Points inside the loop, or on it within a tolerance of 1.2 particle sizes,
                    // are kept.
                    if (((cu[0].Contains(pt, inletPlane, spacing)) == PointContainment.Inside) ||
                             (cu[0].Contains(pt, inletPlane, spacing) == PointContainment.Coincident))
                    {
                        pt.Transform(xformMirror);
                        float invMass = (float)(1.0 / partMass);
                        bool isInlet = true;
                        bool showSphere = true;
                        var particle = new FlexPart(pt, deltaVector, 0, isInlet, 0, invMass, showSphere);

                        spout.AddInletParticle(particle);

                        particleCounter++;
                    }
                }
            }

            // don't start with 0, as it will create the parallel lines of particles we don't want
            double travelTime, drop, gravity, previousFallVelocity, fallVelocity;
            int columnCount = 20;
            travelTime = 0;
            drop = 0;
            gravity = -9810;
            previousFallVelocity = 0;
            fallVelocity = 0;
            var movement = new Vector3d(0, 0, 0);

            // Layer k sits k × size × sin 60° along the normal; its travel time is that distance
            // over the speed, and gravity of −9810 drops it by ½gt².
            for (int k = 1; k < columnCount; k++)
            {
                // E.g. size 10 and speed 2000: k = 1 gives 8.66 along the normal, a time of
                // 0.00433, a fall velocity of about −42.5 and a drop of about −0.09.
                travelTime = k * particleSize * sinImpact / velocity;
                fallVelocity = (gravity * travelTime);
                Vector3d velocityBuffer = new Vector3d(0, 0, previousFallVelocity);
                Vector3d velocityBuffer2 = new Vector3d(0, 0, fallVelocity);

                // Removing the previous layer's fall velocity before adding the new one keeps only
                // the current fall speed in Z on top of the normal velocity; deltaVector carries
                // over between layers, so this order matters.
                deltaVector -= velocityBuffer;
                deltaVector += velocityBuffer2;

                previousFallVelocity = fallVelocity;

                movement = inletPlane.ZAxis;
                movement.Unitize();
                movement *= (k * particleSize * sinImpact);

                drop = 0.5 * gravity * travelTime * travelTime;
                movement.Z += drop;

                Transform forwardT = Transform.Translation(movement);

                for (int i = 0; i < particleMesh; i++)
                {
                    for (int j = 0; j < particleMesh; j++)
                    {
                        // Odd layers are shifted so their particles sit between those of the
                        // neighbouring layers.
                        if (k % 2 == 0)
                        {
                            xx = dX;
                            zz = dZ;
                        }
                        else
                        {
                            xx = dX + (0.5 * particleSize);
                            zz = dZ + wi;
                        }

                        if (i % 2 == 0)
                        {
                            gridX = xx + (0.5 * particleSize) + (j * particleSize);
                        }
                        else
                        {
                            gridX = xx + (1.0 * j * particleSize);
                        }

                        gridY = zz + (1.0 * i * (Math.Sin(Math.PI / 3.0) * particleSize));

                        Point3d pt = inletPlane.PointAt(gridX, gridY);

                        if (((cu[0].Contains(pt, inletPlane, spacing)) == PointContainment.Inside) ||
                             (cu[0].Contains(pt, inletPlane, spacing) == PointContainment.Coincident))
                        {
                            // Once the running count passes maxParticleCount, the remaining points
                            // of later layers are skipped.
                            if (particleCounter <= maxParticleCount)
                            {
                                pt.Transform(forwardT);
                                float invMass = (float)(1.0 / partMass);
                                bool isInlet = true;
                                bool showSphere = true;
                                var particle = new FlexPart(pt, deltaVector, 0, isInlet, 0, invMass, showSphere);

                                spout.AddInletParticle(particle);
                                particleCounter++;
                            }   
                        }
                    }
                }
            }

            double animationTime = 1;
            plugin.SimulationData.m_inletTime = animationTime;

            // The inlet direction is the plane normal; the arrow is a 1000-long line from the
            // chord midpoint, since t still holds half the chord.
            plugin.SimulationData.SetInletDir(inletPlane.ZAxis);
            List<DrawArrowHeadsConduitCommon> flowConduits = plugin.SimulationData.m_inletArrowDraws;
            var vector = inletPlane.ZAxis;
            P0 = line.PointAtLength(t);
            Line newLine = new Line(P0, vector, 1000.0);

            // If a conduit slot already exists for this index, its old conduit is disabled so it
            // stops drawing and the slot is replaced; otherwise the new conduit is appended.
            if (flowConduits.Count >= inletIndex + 1)
            {
                
                DrawArrowHeadsConduitCommon curConduit = flowConduits[inletIndex];
                if (curConduit != null)
                {
                    if (curConduit.m_line.IsValid)
                    {
                        curConduit.Enabled = false;
                    }
                }
                curConduit = new DrawArrowHeadsConduitCommon(newLine, 20, 0.0);
                curConduit.Enabled = true;
                plugin.SimulationData.m_inletArrowDraws[inletIndex] = curConduit;
            } else
            {
                DrawArrowHeadsConduitCommon curConduit = new DrawArrowHeadsConduitCommon(newLine, 20, 0.0);
                curConduit.Enabled = true;
                plugin.SimulationData.m_inletArrowDraws.Add(curConduit);
            }

            vector.Unitize();
            // The unit normal, arrow line and Brep id are stored on the inlet, which is then put
            // back at its index in the simulation data before redrawing.
            spout.SetInletDirection(vector, newLine, inletHandle);
            spout.SetIndex(inletIndex);
            plugin.SimulationData.SetFlowInlet(spout, inletIndex);
            doc.Views.Redraw();
                return Rhino.Commands.Result.Success;
        }


        
    }
}
