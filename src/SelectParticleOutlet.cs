/*
 * Turns a picked surface into the mass-flow counting box. The surface is copied and moved along
 * its normal by the distance the discharge belt covers in 0.01 time units, and the box around both
 * copies is stored in the simulation data. Only Brep and Surface objects produce a box.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace IxtaRo
{
    public class SelectParticleOutlet : Command
    {
        static SelectParticleOutlet _instance;
        public SelectParticleOutlet()
        {
            _instance = this;
        }

        ///<summary>The only instance of the SelectParticleOutlet command.</summary>
        public static SelectParticleOutlet Instance
        {
            get { return _instance; }
        }

        public override string EnglishName
        {
            get { return "SelectParticleOutlet"; }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            RhinoApp.WriteLine("Select a surface as particle outlet", EnglishName);

            var plugin = IxtaRoPlugIn.Instance;
            if (plugin.pluginLease.CloudZooLeaseIsValid == false) { return Result.Failure; }
            var geoms = plugin.SimulationData.getGeom;

            GetObject go = new GetObject();
            go.SetCommandPrompt("Select a surface or polysurface as the particle outlet");
            go.GeometryFilter = ObjectType.Surface | ObjectType.PolysrfFilter;
            go.GroupSelect = false;
            go.SubObjectSelect = false;
            go.EnableClearObjectsOnEntry(false);
            go.EnableUnselectObjectsOnExit(false);
            go.DeselectAllBeforePostSelect = false;
            go.GetMultiple(1, 1);
            if (go.CommandResult() != Result.Success)
                return go.CommandResult();
            var objRef = go.Object(0).Object();

            if (null != objRef)
                objRef.Select(false);

            var geom = objRef.Geometry;

            var objectType = objRef.ObjectType;

            Rhino.Geometry.Vector3d dirVec = new Rhino.Geometry.Vector3d();
            double beltSpeed = plugin.SimulationData.m_dischargeBeltSpeed * 1000;
            var beltAsTime = 0.01;
            // E.g. a stored discharge belt speed of 2 gives 2000 × 0.01 = 20 units of offset; a
            // speed of 0 gives a flat box around the surface alone.
            var deltaDischarge = beltSpeed * beltAsTime;

            if (objectType == ObjectType.Brep)
            {
                // For a polysurface only the first face's underlying surface is used; its normal
                // at parameters (0, 0) is unit length, so the offset equals deltaDischarge.
                Surface surface = (geom as Brep).Surfaces[0];
                dirVec = surface.NormalAt(0, 0);

                dirVec = dirVec * deltaDischarge;
                Surface dupe = (surface.Duplicate() as Surface);
                dupe.Translate(dirVec);

                // Coarse (non-accurate) bounding boxes of the original and the moved copy are
                // united, so the box spans the swept slab.
                BoundingBox all = surface.GetBoundingBox(false);
                all.Union(dupe.GetBoundingBox(false));
                plugin.SimulationData.SetMassFlowBox(all);
            }
            else if (objectType == ObjectType.Surface)
            {
                Surface surface = geom as Surface;
                dirVec = surface.NormalAt(0, 0);
                dirVec = dirVec * deltaDischarge;

                Surface dupe = (surface.Duplicate() as Surface);
                dupe.Translate(dirVec);

                BoundingBox all = surface.GetBoundingBox(false);
                all.Union(dupe.GetBoundingBox(false));
                plugin.SimulationData.SetMassFlowBox(all);
            }

            // Any other object type stores no box, yet the command still returns Success.
            return Result.Success;
        }
    }
}
