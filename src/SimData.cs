/*
 * Keeps the simulation set-up of one document in fields reached through getters and setters,
 * together with the display conduits that draw particles, the legend, screen texts, rigid wires
 * and arrows. The constructor creates the conduits once and then calls Dispose, which rebuilds the
 * data fields, so a reset starts a fresh set-up but keeps the same conduit objects. The legend
 * conduit also owns the colour range, so velocityColorTurbo and the legend labels always share one
 * range. WriteMeshes ties collision meshes to FlexGeom entries through a "meshIndex" user string.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Display;
using Rhino.Geometry;

namespace IxtaRo
{
    /// <summary>
    /// Holds the simulation set-up of the open document: particles, inlets, collision geometry,
    /// motions, wear, rigid bodies, restore points, settings and the conduits that draw them.
    /// </summary>
    public class SimData
    {
        private FlexClass m_flex;
        private FlexGeom m_geom;
        private List<FlexPart> m_particles;
        private List<FlowInlet> m_flowInlets;
        private List<Mesh> m_meshes;
        private List<string> m_geomIds;
        private List<Geoms> m_allGeoms;
        private List<Geoms> m_transGeom;
        private List<string> m_wearGeom;
        private List<RigidBody> m_origRigids;
        private double m_totalTick;
        private BoundingBox m_viewBox;
        private BoundingBox m_massFlowBox;
        private ViewBoxGeom m_viewBoxAdjust;
        private Vector3d m_inletDir;
        private string m_edition;
        private CancellationTokenSource m_tokenSource;
        private Task<int> m_task;
        /// <summary>
        /// SetConduit replaces this field and first turns the old conduit off.
        /// </summary>
        private PointCloudConduit m_conduit;
        private LegendConduit m_legendConduit;
        private TimeConduit m_timeConduit;
        private InfoConduit m_infoConduit;
        private GeomInfoConduit m_geomInfoConduit;

        /// <summary>
        /// One arrow conduit per drawn arrow, grouped by kind. Dispose starts each list empty.
        /// </summary>
        public List<DrawArrowHeadsConduitCommon> m_inletArrowDraws;
        public List<DrawArrowHeadsConduitCommon> m_beltArrowDraws;
        public List<DrawArrowHeadsConduitCommon> m_rotationArrowDraws;
        public List<DrawArrowHeadsConduitCommon> m_vibrationArrowDraws;
        public RigidConduit m_rigidConduit;
        public WatermarkConduit m_watermarkConduit;
        public List<ForceField> forceFieldList { get; set; }
        public List<RestoreClass> m_restorePoints;
        public List<RestoreRigidMesh> m_restoreRigidsMesh;
        public List<int> m_rigidMarked;
        public List<double> m_transList;
        public List<double> m_rotList;
        public List<Point2d> m_vibList;

        /// <summary>
        /// Zero means unset: the inlet commands then use 1800 kg/m³.
        /// </summary>
        public double m_bulkDensity;
        /// <summary>
        /// The panel-wide inlet tonnage. The panel also copies it to the chosen inlet.
        /// </summary>
        public double m_tonnage;
        public double m_inletBeltSpeed;
        public double m_dischargeBeltSpeed;
        public double m_inletTime;
        public double m_rigidsMassFlow;
        public int m_materialType;
        public int m_frictionType;
        /// <summary>
        /// An index into the panel's time-step list; for example, 0 stands for 0.01 s.
        /// </summary>
        public int m_timeStepSelect;
        public bool m_wearTrackBool;

        /// <summary>
        /// The inlet edited on the panel; -1 while none is chosen.
        /// </summary>
        public int m_localInletIndex;

        /// <summary>
        /// The conduits are made here and not in Dispose, so a reset keeps the same conduit
        /// objects. Dispose must run after m_legendConduit exists, because it assigns
        /// m_visualColours through that conduit.
        /// </summary>
        public SimData()
        {
            m_conduit = new PointCloudConduit();
            m_legendConduit = new LegendConduit();
            m_timeConduit = new TimeConduit();
            m_infoConduit = new InfoConduit();
            m_geomInfoConduit = new GeomInfoConduit();
            m_rigidConduit = new RigidConduit();
            m_watermarkConduit = new WatermarkConduit();
            Dispose();
        }

        /// <summary>
        /// Empties the set-up, leaving a fresh one for the next document.
        /// </summary>
        public void Dispose()
        {
            // Each collection is replaced rather than cleared, so lists handed out earlier through
            // getters keep their old contents and no longer belong to this set-up.
            m_flex = new FlexClass();
            m_geom = new FlexGeom();
            m_particles = new List<FlexPart>();
            m_flowInlets = new List<FlowInlet>();
            m_meshes = new List<Mesh>();
            m_geomIds = new List<string>();
            m_allGeoms = new List<Geoms>();
            m_transGeom = new List<Geoms>();
            m_wearGeom = new List<string>();
            m_origRigids = new List<RigidBody>();
            // Also resets the static rigid list in FlexClass.FlexBuffers, which is shared by every
            // SimData.
            FlexClass.FlexBuffers.rigids = new List<RigidBody>();
            m_totalTick = 0;
            m_viewBox = BoundingBox.Empty;
            m_massFlowBox = BoundingBox.Empty;
            m_viewBoxAdjust = new ViewBoxGeom();
            m_inletDir = new Vector3d();
            // A fresh token source, and a task that has already finished with result 0, so GetTask
            // can be awaited or inspected before any run starts.
            m_tokenSource = new CancellationTokenSource();
            m_task = Task.FromResult(0);
            // Assigning through the property replaces the legend conduit's colours, which resets
            // the legend range to 0–5000 mm/s.
            m_visualColours = new VisualColours();

            m_inletArrowDraws = new List<DrawArrowHeadsConduitCommon>();
            m_beltArrowDraws = new List<DrawArrowHeadsConduitCommon>();
            m_rotationArrowDraws = new List<DrawArrowHeadsConduitCommon>();
            m_vibrationArrowDraws = new List<DrawArrowHeadsConduitCommon>();
            forceFieldList = new List<ForceField>();
            m_restorePoints = new List<RestoreClass>();
            m_restoreRigidsMesh = new List<RestoreRigidMesh>();
            m_rigidMarked = new List<int>();
            m_transList = new List<double>();
            m_rotList = new List<double>();
            m_vibList = new List<Point2d>();

            m_bulkDensity = 0;
            m_tonnage = 0;
            m_inletBeltSpeed = 0;
            m_dischargeBeltSpeed = 0;
            m_inletTime = 0;
            m_rigidsMassFlow = 0;
            m_materialType = 0;
            m_frictionType = 0;
            m_timeStepSelect = 0;
            m_wearTrackBool = false;
            // -1 means no inlet is chosen. The panel then updates only its own fields.
            m_localInletIndex = -1;
        }

        public FlexClass getFlex => m_flex;
        public void SetFlex(FlexClass flex) { m_flex = flex; }
        public double getParticleSize() => m_flex.getParticleSize();

        public FlexGeom getGeom => m_geom;
        public void SetGeom(FlexGeom geom) { m_geom = geom; }
        /// <summary>
        /// Clears the entries in place but keeps the FlexGeom's wear-geometry id list.
        /// </summary>
        public void ClearGeom() { m_geom.Clear(); }

        public List<FlexPart> GetParticle => m_particles;
        public void SetParticles(List<FlexPart> particles) { m_particles = particles; }
        /// <summary>
        /// Clears in place, so a list obtained through GetParticle, or passed to SetParticles,
        /// empties too.
        /// </summary>
        public void clearParticles() { m_particles.Clear(); }

        public List<FlowInlet> GetFlowInlets => m_flowInlets;
        public void SetAllInlets(List<FlowInlet> inlets) { m_flowInlets = inlets; }
        /// <summary>
        /// The index must already exist; the list does not grow.
        /// </summary>
        public void SetFlowInlet(FlowInlet inlet, int index) { m_flowInlets[index] = inlet; }
        public void clearInletParticles() { m_flowInlets.ForEach(inlet => inlet.ClearInletParticles()); }
        public void SetInletDir(Vector3d dir) { m_inletDir = dir; }

        public List<Mesh> GetMesh => m_meshes;
        public void ClearMesh() { m_meshes.Clear(); }

        /// <summary>
        /// Replaces the collision meshes, or appends to them when append is true.
        /// </summary>
        public void setMeshes(List<Mesh> meshes, bool append)
        {
            // Without append, a new list is built, so a list read earlier through GetMesh keeps
            // its old meshes. With append, the current list grows in place.
            if (!append)
                m_meshes = new List<Mesh>();
            m_meshes.AddRange(meshes);
        }

        /// <summary>
        /// Hands each collision-geometry entry the mesh whose "meshIndex" user string matches its
        /// own index, so the entries and the mesh list share the same meshes again.
        /// </summary>
        public void WriteMeshes(List<Mesh> meshes)
        {
            // Each entry receives every mesh whose "meshIndex" string equals its m_meshIndex
            // written by Convert.ToString; for example, index 2 takes all meshes tagged "2".
            foreach (Geoms g in m_geom)
                g.SetMeshes(meshes.FindAll(m => m.GetUserString("meshIndex") == Convert.ToString(g.m_meshIndex)));
        }

        public List<string> GetGeomId => m_geomIds;
        public void SetGeomId(List<string> ids) { m_geomIds = ids; }
        public void ClearGeomId() { m_geomIds.Clear(); }

        public List<Geoms> GetAllGeoms => m_allGeoms;
        public void SetAllGeoms(List<Geoms> geoms) { m_allGeoms = geoms; }
        public void ClearAllGeoms() { m_allGeoms.Clear(); }

        /// <summary>
        /// The discharge belts: collision entries that move by translation.
        /// </summary>
        public List<Geoms> GetTransGeom => m_transGeom;
        /// <summary>
        /// The direction and arrow come from the first translating entry only. With none, they are
        /// a zero vector and a default Line.
        /// </summary>
        public Vector3d GetDisBeltDir => m_transGeom.Count > 0 ? m_transGeom[0].GetDirection : new Vector3d();
        public Line GetBeltArrowLine => m_transGeom.Count > 0 ? m_transGeom[0].GetArrow : new Line();

        public List<string> GetWearGeom => m_wearGeom;
        public void SetWearGeom(List<string> ids) { m_wearGeom = ids; }
        public void ClearWearGeom() { m_wearGeom.Clear(); }

        public List<RigidBody> GetOrigRigids => m_origRigids;
        public void SetOrigRigids(List<RigidBody> rigids) { m_origRigids = rigids; }

        public double GetTotalTick => m_totalTick;
        public void setTotalTick(double tick) { m_totalTick = tick; }
        public void resetTotalTick() { m_totalTick = 0; }

        public BoundingBox GetViewBox => m_viewBox;
        public void SetViewBox(BoundingBox box) { m_viewBox = box; }
        public BoundingBox GetMassFlowBox => m_massFlowBox;
        public void SetMassFlowBox(BoundingBox box) { m_massFlowBox = box; }
        public ViewBoxGeom GetViewBoxAdjust() => m_viewBoxAdjust;

        /// <summary>
        /// Changes the existing ViewBoxGeom in place, so a reference obtained from GetViewBoxAdjust
        /// sees the update.
        /// </summary>
        public void SetViewBoxAdjust(GeometryBase geom, Guid id)
        {
            m_viewBoxAdjust.geom = geom;
            m_viewBoxAdjust.viewBoxGeomId = id;
        }

        public string GetEdition => m_edition;
        public void SetEdition(string edition) { m_edition = edition; }

        public CancellationTokenSource GetTokenSource => m_tokenSource;
        public Task<int> GetTask => m_task;

        public PointCloudConduit getConduit => m_conduit;

        /// <summary>
        /// The new point cloud replaces the old one, which stops drawing.
        /// </summary>
        public void SetConduit(PointCloudConduit conduit)
        {
            // The new conduit's Enabled state is left as the caller set it.
            m_conduit.Enabled = false;
            m_conduit = conduit;
        }

        public LegendConduit getLegendConduit => m_legendConduit;
        public TimeConduit GetTimeConduit => m_timeConduit;
        public InfoConduit GetInfoConduit => m_infoConduit;
        public GeomInfoConduit GetGeomInfoConduit => m_geomInfoConduit;

        /// <summary>
        /// The speed range of the colour legend, kept by the legend conduit that draws it.
        /// </summary>
        public VisualColours m_visualColours
        {
            get { return m_legendConduit.m_colours; }
            set { m_legendConduit.m_colours = value; }
        }

        /// <summary>
        /// Returns the Turbo colour as ARGB for a speed in mm/s over the legend's current range.
        /// </summary>
        public int velocityColorTurbo(double speed)
        {
            return m_visualColours.TurboArgb(speed);
        }

        /// <summary>
        /// The colour map and the speed range (mm/s) that it spans.
        /// </summary>
        [Serializable]
        public class VisualColours
        {
            public double m_minSpeed = 0;
            public double m_maxSpeed = 5000;

            /// <summary>
            /// Maps the speed over the range to the Turbo colour map (polynomial fit) as ARGB.
            /// </summary>
            public int TurboArgb(double speed)
            {
                // Normalises the speed over the range; for example, 2500 mm/s on 0–5000 gives 0.5.
                // An empty or reversed range maps every speed to 0, the lowest colour, and speeds
                // outside the range clamp to the ends.
                double x = m_maxSpeed > m_minSpeed ? (speed - m_minSpeed) / (m_maxSpeed - m_minSpeed) : 0;
                x = Math.Max(0, Math.Min(1, x));
                // Each channel is a fifth-degree polynomial in Horner form. Its result can stray
                // slightly outside 0–1, which ToByte clamps.
                double r = 0.13572138 + x * (4.61539260 + x * (-42.66032258 + x * (132.13108234 + x * (-152.94239396 + x * 59.28637943))));
                double g = 0.09140261 + x * (2.19418839 + x * (4.84296658 + x * (-14.18503333 + x * (4.27729857 + x * 2.82956604))));
                double b = 0.10667330 + x * (12.64194608 + x * (-60.58204836 + x * (110.36276771 + x * (-89.90310912 + x * 27.34824973))));
                // Color.FromArgb with three channels sets alpha to 255, so the result is opaque.
                return Color.FromArgb(ToByte(r), ToByte(g), ToByte(b)).ToArgb();
            }

            private static int ToByte(double c)
            {
                // Clamps to 0–1 and then scales. For example, 0.5 gives 127.5, which Math.Round
                // rounds to the even 128.
                return (int)Math.Round(255 * Math.Max(0, Math.Min(1, c)));
            }
        }

        public class ViewBoxGeom
        {
            public GeometryBase geom;
            public Guid viewBoxGeomId = Guid.Empty;
        }

        public class ParticleDrawData
        {
            public Point3d position;
            public Color color;
            public int i;
        }

        public class PointCloudConduit : DisplayConduit
        {
            public DisplayBitmapDrawList bmDrawList;
            /// <summary>
            /// One blank 8×8 bitmap shared by every point-cloud conduit. The trailing true passed
            /// to DrawSprites sizes each sprite in world units.
            /// </summary>
            private static readonly DisplayBitmap m_sprite = new DisplayBitmap(new Bitmap(8, 8));

            protected override void PostDrawObjects(DrawEventArgs e)
            {
                // Nothing is drawn until some caller assigns a draw list.
                if (bmDrawList != null)
                    e.Display.DrawSprites(m_sprite, bmDrawList, 10.0f, true);
            }
        }

        public class LegendConduit : DisplayConduit
        {
            public VisualColours m_colours = new VisualColours();

            protected override void DrawForeground(DrawEventArgs e)
            {
                var steps = 5;
                for (int k = 0; k <= steps; k++)
                {
                    // Six labels in five equal steps from minimum to maximum, placed 20 pixels
                    // apart upward from y 300. For example, k = 2 on 0–5000 gives 2000 mm/s at y
                    // 260, shown in m/s and drawn in its own colour.
                    var speed = m_colours.m_minSpeed + (m_colours.m_maxSpeed - m_colours.m_minSpeed) * k / steps;
                    e.Display.Draw2dText(speed * 0.001 + " m/s", Color.FromArgb(m_colours.TurboArgb(speed)),
                        new Point2d(20, 300 - 20 * k), false, 14);
                }
            }
        }

        /// <summary>
        /// Draws its text at a fixed place on the screen.
        /// </summary>
        public class TextConduit : DisplayConduit
        {
            /// <summary>
            /// Starts empty, so nothing is drawn until text is set. The text is drawn black at size
            /// 14.
            /// </summary>
            public string m_text = String.Empty;
            private readonly Point2d m_position;

            public TextConduit(Point2d position)
            {
                m_position = position;
            }

            protected override void DrawForeground(DrawEventArgs e)
            {
                e.Display.Draw2dText(m_text, Color.Black, m_position, false, 14);
            }
        }

        /// <summary>
        /// The text conduits stack down the screen at fixed y positions: watermark at 10, time at
        /// 40, info at 70 and geometry info at 130.
        /// </summary>
        public class TimeConduit : TextConduit
        {
            public TimeConduit() : base(new Point2d(20, 40)) { }
        }

        public class InfoConduit : TextConduit
        {
            public InfoConduit() : base(new Point2d(20, 70)) { }
        }

        public class GeomInfoConduit : TextConduit
        {
            public GeomInfoConduit() : base(new Point2d(20, 130)) { }
        }

        public class WatermarkConduit : TextConduit
        {
            public WatermarkConduit() : base(new Point2d(20, 10))
            {
                m_text = "NorleTro";
            }
        }

        public class RigidConduit : DisplayConduit
        {
            /// <summary>
            /// Starts as an empty mesh, so no wires are drawn until it is replaced.
            /// </summary>
            public Mesh m_mesh = new Mesh();

            protected override void PostDrawObjects(DrawEventArgs e)
            {
                e.Display.DrawMeshWires(m_mesh, Color.DimGray);
            }
        }

        public class DrawArrowHeadsConduitCommon : DisplayConduit
        {
            public Line m_line;
            private readonly int m_screenSize;
            private readonly double m_relativeSize;

            public DrawArrowHeadsConduitCommon(Line line, int screenSize, double relativeSize)
            {
                m_line = line;
                m_screenSize = screenSize;
                m_relativeSize = relativeSize;
            }

            protected override void DrawForeground(DrawEventArgs e)
            {
                // Draws a red arrow along m_line, passing both sizes to DrawArrow exactly as
                // given.
                e.Display.DrawArrow(m_line, Color.Red, m_screenSize, m_relativeSize);
            }
        }
    }
}
