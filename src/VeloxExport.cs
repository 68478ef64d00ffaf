/*
 * Adds a snapshot of the simulation to the document as ordinary objects. Particles whose positions
 * lie inside the adjusted view box become one point cloud, each point coloured by the particle's
 * speed through the simulation data's colour scale. Rigid bodies whose shape centres lie inside
 * the same box are added as their moved meshes, and the views are then redrawn.
 */
using static IxtaRo.FlexClass;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Input;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace IxtaRo
{
    [Rhino.Commands.CommandStyle(Style.ScriptRunner)]
    public class VeloxExport: Rhino.Commands.Command
    {
        static VeloxExport _instance;
        public VeloxExport()
        {
            _instance = this;



        }

        ///<summary>The only instance of the VeloxExport command.</summary>
        public static VeloxExport Instance
        {

            get { return _instance; }
        }

        public override string EnglishName
        {
            get { return "NorleTroParticlesExport"; }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            RhinoApp.WriteLine("Export the particles from NorleTro", EnglishName);

            IxtaRoPlugIn thisPlugin = IxtaRoPlugIn.Instance;

            List<FlexPart> particles = thisPlugin.SimulationData.GetParticle;

            // Goal: Export a point cloud of all particles with colours included
            PointCloud particleCloud = new PointCloud();

            // Setting up the bounding box first
            BrepVertexList brepBbox = ((Brep)thisPlugin.SimulationData.GetViewBoxAdjust().geom).Vertices;

            // The box's frame comes from its first three vertices, so its axes follow the view
            // box's orientation rather than the world axes.
            Plane boxPlane = new Plane(brepBbox[0].Location, brepBbox[1].Location, brepBbox[2].Location);

            List<Point3d> boxPoint = new List<Point3d>();
            foreach (BrepVertex vertex in brepBbox)
            {
                boxPoint.Add(vertex.Location);
            }

            // This Box constructor fits a box in that plane around all the vertex locations,
            // giving the region used for every containment test below.
            Box newBox = new Box(boxPlane, boxPoint);

            foreach (FlexPart particle in particles)
            {
                Point3d position = particle.Position;

                if (newBox.Contains(position))
                {
                    Vector3d velocity = particle.Velocity;
                    // This is the length of the velocity vector, the value the colour scale is
                    // looked up with.
                    double speed = Math.Sqrt(Math.Pow(velocity.X, 2) + Math.Pow(velocity.Y, 2) + Math.Pow(velocity.Z, 2));

                    Color color = Color.FromArgb(thisPlugin.SimulationData.velocityColorTurbo(speed));

                    particleCloud.Add(position, color);
                }
            }
            

            doc.Objects.Add(particleCloud);

            // Ensure we only show the rigids inside the bounding box

            FlexBuffers.rigids.ForEach(rigid => {
                // Only the shape centre is tested, so a rigid mesh that crosses the box boundary
                // is added whole or not at all.
                if (newBox.Contains(rigid.GetShapeCenterPoint()))
                {
                    doc.Objects.Add(rigid.GetMovedMesh);
                }
            });
            doc.Views.Redraw();

            Rhino.UI.Dialogs.ShowMessage("The particles have been exported as Point Cloud", "Point Cloud Added");

            return Result.Success;
        }
    }
}
