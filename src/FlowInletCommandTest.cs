/*
 * Builds or rebuilds the particle inlet in the slot currently selected in the plugin's simulation
 * data. It reads that inlet's tonnage and belt speed, asks for a parabolic or rectangular
 * cross-section and two edge points, fits the parabolic cross-section's area to the flow the belt
 * must carry, and adds the trimmed planar surface to the document on a shared layer. It then fills
 * the surface with a hexagonal grid of inlet particles moving along the surface normal, and for
 * the parabolic shape stacks further falling layers behind it. Finally it replaces the inlet's
 * display arrow and writes the inlet back into its slot; lengths are in millimetres, times in
 * seconds and masses in kilograms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using static IxtaRo.FlexClass;

namespace IxtaRo
{
    [Rhino.Commands.CommandStyle(Style.ScriptRunner)]
	public class FlowInletCommandTest : Rhino.Commands.Command
	{
        /// <summary>
        /// Set by the constructor, so Instance returns the most recently constructed command
        /// object.
        /// </summary>
        static FlowInletCommandTest _instance;
        public FlowInletCommandTest()
		{
            _instance = this;
        }

        ///<summary>The only instance of the FlowInletCommandTest command.</summary>
        public static FlowInletCommandTest Instance
        {
            
            get { return _instance; }
        }

        public override string EnglishName
		{
			get { return "ChuteInletTest"; }
		}

		protected override Result RunCommand( RhinoDoc doc, RunMode mode )
		{
            RhinoApp.WriteLine("This command will generate the particle injection inlet", EnglishName);

            IxtaRoPlugIn veloxPlugin = IxtaRoPlugIn.Instance;

            int solidType = 1;  //0 - Parabolic Inlet, 1 - Rectangular Inlet

            List<Point3d> outletPoints = new List<Point3d>();
            List<Vector3d> travelVelocity = new List<Vector3d>();
            List<NurbsCurve> curves = new List<NurbsCurve>();

            Point3d pt1 = new Point3d();
            Point3d pt2 = new Point3d();

            // A value of -1 means no inlet slot is selected; any other value indexes the list of
            // flow inlets.
            int localInletIndex = veloxPlugin.SimulationData.m_localInletIndex;
            List<FlowInlet> inlets = veloxPlugin.SimulationData.GetFlowInlets;
            FlowInlet inlet = new FlowInlet();

            if (localInletIndex > -1)
            {
                // FlowInlet is a class, so the edits below change the listed object itself before
                // SetFlowInlet stores it again.
                inlet = inlets[localInletIndex];
            }
            else
            {
                Rhino.UI.Dialogs.ShowMessage("Something's gone wrong", "Setup error");
                return Result.Cancel;
            }

            double tonnageInput = inlet.m_tonnage;
            double beltSpeedInput = inlet.m_inletBeltSpeed * 1000; // Converting to mm/s
            double bulkDensity = veloxPlugin.SimulationData.m_bulkDensity;

            // A zero bulk density means none was set, so 1800 kg/m³ is used and the material
            // density becomes 1800 / 0.6 = 3000 kg/m³.
            if (bulkDensity == 0)
            {
                bulkDensity = 1800; // Default value
            }

            double chuteAngleDeg = 60;
            double mat_density = bulkDensity / 0.6; // Assuming 60% packing fraction, density of the coal
            double particleSize = veloxPlugin.SimulationData.getParticleSize();

            // Belt speed divides both the required flow area and the layer travel times, and a
            // zero tonnage leaves no area to fit, so both must be non-zero.
            if (tonnageInput == 0 || beltSpeedInput == 0)
            {
                Rhino.UI.Dialogs.ShowMessage("Please set the tonnage and belt speed.", "Setup error");
                return Result.Cancel;
            }

            GetInteger getinletOption = new GetInteger();
            getinletOption.AcceptNumber(true, true);

            RhinoApp.SetFocusToMainWindow(doc);
            getinletOption.SetCommandPrompt("Set Option 0 for Parabolic Inlet; 1 for Rectangular Inlet");
            getinletOption.Get();
            if (getinletOption.CommandResult() != Result.Success)
                return getinletOption.CommandResult();

            solidType = getinletOption.Number();

            // Only 0 (parabolic) and 1 (rectangular) are valid; any other option would match
            // neither shape branch below.
            if (solidType > 1 || solidType < 0)
            {
                Rhino.UI.Dialogs.ShowMessage("Invalid options, please try again.", "Options error");
                return Result.Cancel;
            }

            double inletHeight = 0.0;
            // Only the rectangle asks for height and spacing; the parabolic shape keeps the
            // plugin's particle size as spacing and gets its height from the area fit below.
            if (solidType == 1)
            {
                GetNumber intGetNumber = new GetNumber();
                intGetNumber.AcceptNumber(true, true);

                intGetNumber.SetCommandPrompt("Enter height:");
                intGetNumber.Get();
                if (intGetNumber.CommandResult() != Result.Success)
                    return intGetNumber.CommandResult();
                inletHeight = intGetNumber.Number();

                intGetNumber.SetCommandPrompt("Enter spacing:");
                intGetNumber.Get();
                if (intGetNumber.CommandResult() != Result.Success)
                    return intGetNumber.CommandResult();
                // The entered spacing replaces the particle size for the rest of the command, so
                // it sets the grid pitch, the particle radius and therefore the particle mass.
                particleSize = intGetNumber.Number();
            }

            RhinoApp.SetFocusToMainWindow(doc);
            GetPoint gp;

            gp = new GetPoint();
            gp.EnableSnapToCurves(true);
            gp.SetCommandPrompt("Select start point of the inlet");
            gp.Get();

            if (gp.CommandResult() != Result.Success)
                return gp.CommandResult();

            pt1 = gp.Point();

            gp.SetCommandPrompt("Select the end point of the inlet");
            gp.Get();

            if (gp.CommandResult() != Result.Success)
                return gp.CommandResult();

            pt2 = gp.Point();

            LineCurve edgeLine = new LineCurve(pt1, pt2);

            // A zero-length edge gives no plane and a zero half length L, which the area fit
            // divides by.
            if (!edgeLine.IsValid || edgeLine.GetLength() <= 1e-08)
            {
                Rhino.UI.Dialogs.ShowMessage("Please select the points again.", "Setup error");
                return Result.Cancel;
            }

            Vector3d project = pt2 - pt1;
            Vector3d projectVector = new Vector3d();
            NurbsCurve curve = NurbsCurve.CreateFromArc(new Arc()); //Empty curve just to initialize curve
            double L = 0.0;
            Point3d midPoint = new Point3d();
            Point3d pt1Add = new Point3d();
            Point3d pt2Add = new Point3d();
            Curve[] newcurves;
            double volInput, coeff_tol, vol2;
            Plane inletPlane;
            Brep solid;
            double area2;
            double sin60;


            if (solidType == 0)
            {
                L = project.Length / 2;

                // The start tangent rises L·tan 60° over a run of L, so the arc leaves pt1 at 60°
                // to the edge; a 1000 mm edge gives L = 500 and a rise of about 866 mm.
                double height = L * Math.Tan(chuteAngleDeg * Math.PI / 180);
                midPoint = edgeLine.PointAtLength(L);

                int inclineSign = 1;    // Possibility to have the option to have a negative incline 

                midPoint.Z += (height * inclineSign);   //Assuming that the chute is inclined upwards (-ve inclined chute not modelled)

                projectVector = midPoint - pt1;
                // This Arc constructor takes start point, tangent at start and end point, so
                // midPoint only steers the direction the arc leaves pt1.
                curve = NurbsCurve.CreateFromArc(new Arc(pt1, projectVector, pt2));
                curves.Add(curve);
                curves.Add(edgeLine.ToNurbsCurve());
            }
            else if (solidType == 1)
            {
                L = project.Length / 2;

                midPoint = edgeLine.PointAtLength(L);

                // Creating the points for the next line
                pt1Add = pt1;
                // The rectangle is the edge raised straight up by the entered height, so its area
                // is edge length times height and is not fitted afterwards.
                pt1Add.Z += inletHeight;
                pt2Add = pt2;
                pt2Add.Z += inletHeight;

                // Creating the lines
                LineCurve line1 = new LineCurve(pt1, pt2);
                LineCurve line2 = new LineCurve(pt1, pt1Add);
                LineCurve line3 = new LineCurve(pt1Add, pt2Add);
                LineCurve line4 = new LineCurve(pt2, pt2Add);

                curves.Add(line1.ToNurbsCurve());
                curves.Add(line2.ToNurbsCurve());
                curves.Add(line3.ToNurbsCurve());
                curves.Add(line4.ToNurbsCurve());
            }

            // The pieces join into one closed loop, newcurves[0], which both trims the plane and
            // decides later which grid points become particles.
            newcurves = Curve.JoinCurves(curves);

            // 1. Calculating the volume flow rate
            volInput = tonnageInput * 1000 / 3600 / (beltSpeedInput * 0.001) / bulkDensity;         // Assuming this input is in mm

            // 2. Using a 3D representation of the geometry - use the curve for calculating the surface area

            sin60 = Math.Sin(Math.PI / 3);


            // Creating the surface
            inletPlane = new Plane();

            if (solidType == 0)
            {
                // The plane's origin is pt1 and its X axis points to pt2; its normal, the particle
                // direction, follows from the pick order. Collinear points leave the plane invalid
                // and the command stops.
                inletPlane = new Plane(pt1, pt2, midPoint);

                if (!inletPlane.IsValid)
                {
                    return Result.Cancel;
                }
            }
            else if (solidType == 1)
            {
                inletPlane = new Plane(pt1, pt2, pt1Add);

                if (!inletPlane.IsValid)
                {
                    return Result.Cancel;
                }
            }

            // Creating solid
            solid = Brep.CreateTrimmedPlane(inletPlane, newcurves);
            // GetArea returns square model units, so the 1E-06 factor assumes the model is in
            // millimetres.
            area2 = solid.GetArea() * 1E-06;                                        // Units of m^2 now

            // Check change incline of the chute to edit how much the chute slope by until the area is within tolerance of the volumetric flow rate
            coeff_tol = 0.0001;
            // The required area is tonnage in kg/s over belt speed in m/s over bulk density; e.g.
            // 3600 t/h at 2 m/s and 1800 kg/m³ gives 1000 / 2 / 1800 ≈ 0.278 m², and vol2 is that
            // minus the surface area.
            vol2 = volInput - area2;

            // Only the parabolic shape is fitted; the rectangle keeps the area set by the user's
            // height and edge length.
            if (solidType == 0)
            {
                // This loop runs until the area converges within 0.0001 m². An arc holds at most
                // a half circle, so an edge too short for the flow is refused after 1000 passes.
                int passes = 0;
                while (Math.Abs((vol2)) > coeff_tol)
                {
                    if (++passes > 1000)
                    {
                        Rhino.UI.Dialogs.ShowMessage("Please select the points again.", "Setup error");
                        return Result.Cancel;
                    }
                    // Each step raises the apex by the area error over the steepest growth of the
                    // area, 2/3 L per mm of height, so the correction never overshoots.
                    midPoint.Z += (vol2 * 1E06 * 1.5 / L);
                    projectVector = midPoint - pt1;
                    curve = NurbsCurve.CreateFromArc(new Arc(pt1, projectVector, pt2));

                    // The list is cleared each pass so the join sees only the current arc and the
                    // fixed edge.
                    curves.Clear();
                    curves.Add(curve);
                    curves.Add(edgeLine.ToNurbsCurve());
                    newcurves = Curve.JoinCurves(curves);

                    inletPlane = new Plane(pt1, pt2, midPoint);

                    solid = Brep.CreateTrimmedPlane(inletPlane, newcurves);
                    area2 = solid.GetArea() * 1E-06; //Units of m^2 now
                    vol2 = volInput - area2;
                }
            }

            // Add this new object to the document/scene
            Guid id = inlet.GetInletId;
            // A non-empty id means this inlet was built before; its old surface and particles are
            // removed so a rerun replaces them instead of adding a second set.
            if (Guid.Empty != id)
            {
                doc.Objects.Delete(id, true);
                inlet.ClearInletParticles();
            }

            id = doc.Objects.Add(solid);
            inlet.SetInletId(id);

            // Assigning the colour of the object to the NorleTro inlet layer
            string layerName = "NorleTro_inlet";
            // The layer is looked up by name and created in black only when missing, so all inlet
            // surfaces share it.
            Layer layer = doc.Layers.FindName(layerName);
            int layerindex = 0;

            if (null == layer)
            {
                layerindex = doc.Layers.Add(layerName, System.Drawing.Color.Black);
            }
            else
            {
                layerindex = layer.Index;
            }

            RhinoObject obj = doc.Objects.FindId(id);
            obj.Attributes.LayerIndex = layerindex;
            obj.CommitChanges();


            // 3. Generating the particles - grid of particles based on the selected dimensions
            double xOffset = pt1.X - inletPlane.OriginX;
            double zOffset = pt1.Z - inletPlane.OriginZ;


            // The grid reaches at most gridSize spacings along each plane axis, e.g. 120 × 10 mm =
            // 1200 mm for the parabolic shape; parts of a larger surface stay unfilled.
            int gridSize = 120;
            if (solidType == 1)
            {
                gridSize = 300;
            }

            // Points within a fifth of the spacing of the boundary count as on it and are kept.
            double error = particleSize * .2;

            double gridX;
            double particleMass;

            double radius;

            double gridY;
            int particlesCount;
            Vector3d velocityVector = new Vector3d(0, 0, 0);

            // Half the spacing times tan 30° is the height of an equilateral triangle's centre
            // above its base, e.g. about 2.89 mm for a 10 mm spacing, so shifted layers sit over
            // the hollows of the layer before.
            double y_offset = (0.5 * particleSize * Math.Tan(Math.PI / 6));

            double timeStep = veloxPlugin.SimulationData.getFlex.GetTimeStep();
            particlesCount = 0;

            radius = (0.5 * particleSize);
            // The radius is converted from millimetres to metres before cubing; a 10 mm spacing at
            // 3000 kg/m³ gives 5.236e-7 m³ and about 1.571e-3 kg per particle.
            particleMass = 4.0 / 3.0 * Math.PI * Math.Pow(radius * 1E-3, 3) * (mat_density); // kg

            // Tonnage / 3.6 is the mass rate in kg/s, so this is the number of particles one time
            // step should carry; 3600 t/h with a 0.001 s step and the mass above gives 1 /
            // 0.001571 ≈ 637.
            int maxParticleCount = Convert.ToInt32(tonnageInput / 3.6 * timeStep / particleMass);

            // Every particle starts moving along the plane normal at the belt speed in mm/s.
            velocityVector = inletPlane.ZAxis;
            velocityVector.Unitize();

            velocityVector *= beltSpeedInput;
            travelVelocity.Add(velocityVector);

            Vector3d projdirNoMirror = inletPlane.ZAxis;
            projdirNoMirror.Unitize();

            Transform mirror = Transform.Mirror(midPoint, projdirNoMirror);
            double xParticle = 0;
            double yParticle = 0;

            for (int i = 0; i < gridSize; i++)
            {
                for (int j = 0; j < gridSize; j++)
                {
                    xParticle = xOffset;
                    yParticle = zOffset;

                    // Even rows are shifted half a spacing and rows are sin 60° times the spacing
                    // apart, giving hexagonal packing; with 10 mm spacing row 0 starts at x = 5,
                    // row 1 at x = 0 and y = 8.66.
                    if (i % 2 == 0)
                    {
                        gridX = xParticle + 0.5 * particleSize + j * particleSize;
                    }
                    else
                    {
                        gridX = xParticle + j * particleSize;
                    }

                    gridY = yParticle + i * sin60 * particleSize;

                    // PointAt maps plane coordinates to a world point: origin plus gridX along the
                    // X axis plus gridY along the Y axis.
                    Point3d pt = inletPlane.PointAt(gridX, gridY);

                    // Check if it is inside the drawn rectangular region.
                    if (newcurves[0].Contains(pt, inletPlane, error) == PointContainment.Inside || newcurves[0].Contains(pt, inletPlane, error) == PointContainment.Coincident)
                    {
                        // Mirror the position
                        pt.Transform(mirror);

                        // Create the particle at the current position and with the given velocity
                        int type = 0;
                        int family = 0; // do not create sub particle
                        // Each particle carries the reciprocal of the mass computed above, e.g.
                        // about 636.6 per kg for a 1.571e-3 kg particle.
                        float invMass = (float)(1.0 / particleMass);
                        bool isInlet = true;
                        bool showSphere = true;

                        FlexPart particle = new FlexPart(pt, velocityVector, type, isInlet, family, invMass, showSphere);
                        inlet.AddInletParticle(particle);

                        particlesCount++;
                    }
                }
            }

            int layerCount = 20;
            double fallVelocity = 0;
            double previousFallVelocity = 0;
            double gravity = -9810;

            // Further layers are only stacked for the parabolic inlet, with k running from 1 to 19
            // behind the first sheet.
            if (solidType != 1)
            {
                for (int k = 1; k < layerCount; k++)
                {
                    // Each layer sits k row pitches along the normal, and the belt covers that
                    // distance in travelTime; with 10 mm spacing and 2000 mm/s, k = 1 gives 8.66
                    // mm, 0.00433 s and a fall speed of about -42.5 mm/s.
                    double travelTime = (k * particleSize * sin60) / beltSpeedInput;
                    fallVelocity = gravity * travelTime;

                    Vector3d translationVectorActual = new Vector3d(0, 0, fallVelocity);
                    Vector3d transAmtActual = new Vector3d(0, 0, previousFallVelocity);

                    // Removing the previous fall speed before adding the new one keeps the
                    // velocity's Z part equal to the belt's Z part plus only this layer's fall
                    // speed.
                    velocityVector -= transAmtActual;
                    velocityVector += translationVectorActual;

                    previousFallVelocity = fallVelocity;

                    projdirNoMirror = inletPlane.ZAxis;
                    projdirNoMirror.Unitize();

                    projdirNoMirror *= k * particleSize * sin60;

                    // The free-fall drop over the same time, about -0.092 mm for k = 1 in the
                    // example, is added to the offset along the normal.
                    double drop = 0.5 * gravity * travelTime * travelTime;

                    projdirNoMirror.Z += drop;

                    Transform change = Transform.Translation(projdirNoMirror);

                    for (int i = 0; i < gridSize; i++)
                    {
                        for (int j = 0; j < gridSize; j++)
                        {
                            // Odd layers shift half a spacing along the edge and by y_offset
                            // across it, matching the hollows of the even layers.
                            if (k % 2 == 0)
                            {
                                xParticle = xOffset;
                                yParticle = zOffset;
                            }
                            else
                            {
                                xParticle = xOffset + 0.5 * particleSize;
                                yParticle = zOffset + y_offset;
                            }

                            if (i % 2 == 0)
                            {
                                gridX = xParticle + 0.5 * particleSize + j * particleSize;
                            }
                            else
                            {
                                gridX = xParticle + j * particleSize;
                            }

                            gridY = yParticle + i * sin60 * particleSize;

                            Point3d pt = inletPlane.PointAt(gridX, gridY);

                            // Check if it is inside the drawn rectangular region.
                            if (newcurves[0].Contains(pt, inletPlane, error) == PointContainment.Inside || newcurves[0].Contains(pt, inletPlane, error) == PointContainment.Coincident)
                            {
                                // The cap counts the first sheet as well but only limits these
                                // stacked layers, so the first sheet is always added whole.
                                if (particlesCount <= maxParticleCount)
                                {
                                    pt.Transform(change);

                                    int type = 0;
                                    int family = 0; // do not create sub particle
                                    float invMass = (float)(1.0 / particleMass);
                                    bool isInlet = true;
                                    bool showSphere = true;

                                    FlexPart particle = new FlexPart(pt, velocityVector, type, isInlet, family, invMass, showSphere);
                                    inlet.AddInletParticle(particle);

                                    particlesCount++;
                                }
                            }
                        }
                    }
                }
            }

            double time_out = 1;
            veloxPlugin.SimulationData.m_inletTime = time_out;

            veloxPlugin.SimulationData.SetInletDir(inletPlane.ZAxis);

            // This is what draws the arrow used in the simulation view
            List<SimData.DrawArrowHeadsConduitCommon> inletArrows = veloxPlugin.SimulationData.m_inletArrowDraws;

            Vector3d direction = inletPlane.ZAxis;
            // midPoint was moved by the parabolic fit, so it is taken again from the edge to start
            // the arrow at the edge centre and run it 1000 mm along the normal.
            midPoint = edgeLine.PointAtLength(L);
            Line line = new Line(midPoint, direction, 1000.0);

            // An existing slot for this inlet has its arrow replaced in place; otherwise the new
            // arrow is appended to the list.
            if (inletArrows.Count >= localInletIndex + 1)
            {
                SimData.DrawArrowHeadsConduitCommon arrow_local = inletArrows[localInletIndex];

                if (arrow_local != null)
                {
                    if (arrow_local.m_line.IsValid)
                    {
                        // The old conduit is disabled before the slot is overwritten so it stops
                        // drawing in the viewport.
                        arrow_local.Enabled = false;
                    }
                }

                arrow_local = new SimData.DrawArrowHeadsConduitCommon(line, 20, 0.0);
                arrow_local.Enabled = true;
                veloxPlugin.SimulationData.m_inletArrowDraws[localInletIndex] = arrow_local;
            }
            else
            {
                SimData.DrawArrowHeadsConduitCommon arrow_local = new SimData.DrawArrowHeadsConduitCommon(line, 20, 0.0);
                arrow_local.Enabled = true;
                veloxPlugin.SimulationData.m_inletArrowDraws.Add(arrow_local);
            }

            projdirNoMirror = inletPlane.ZAxis;
            // The inlet stores the unit normal, while SetInletDir above receives the plane's Z
            // axis as it is.
            projdirNoMirror.Unitize();

            // Finalise the flow inlet
            inlet.SetInletDirection(projdirNoMirror, line, id);
            inlet.SetIndex(localInletIndex);

            // Save the flow inlet and redraw the display
            veloxPlugin.SimulationData.SetFlowInlet(inlet, localInletIndex);
            doc.Views.Redraw();

            return Result.Success;
        }

	}
}
