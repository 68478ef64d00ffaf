/*
 * Hosts the plug-in's single instance, which owns one SimData holding the simulation state and
 * keeps it in step with the Rhino document. On save, WriteDocument packs that state into an
 * ArchivableDictionary. It uses protobuf for the particle, restore-point and rigid-body records
 * and BinaryFormatter for the rest. ReadDocument unpacks the same keys, each of them optional, and
 * then RedrawAll rebuilds the viewport conduits: particle cloud, rigid mesh, time, material info,
 * legend, watermark and arrow heads. Closing a document disables and discards those conduits, and
 * selection events fill a text conduit with the numbers of the chosen geometries. Loading goes
 * ahead only once the licence request succeeds, and lease changes set the particle and rigid
 * limits held on FlexClass.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using System.Windows.Forms;
using ProtoBuf;
using Rhino;
using Rhino.Collections;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.PlugIns;
using Rhino.UI;
using Color = System.Drawing.Color;
using Point2d = Rhino.Geometry.Point2d;

namespace IxtaRo
{
    /// <summary>
    /// Rhino plug-in entry point. The constructor publishes the object through Instance, so that
    /// static callbacks such as OnLeaseChanged can reach SimulationData.
    /// </summary>
    public class IxtaRoPlugIn : PlugIn
    {
        /// <summary>
        /// MAJOR and MINOR are written as the chunk version on save. ReadDocument compares the
        /// stored pair with them to choose how particles are decoded.
        /// </summary>
        private const int MAJOR = 2;
        private const int MINOR = 0;
        private const int DictVersion = 1;
        /// <summary>
        /// Message id that FormatErrorMessage maps to the duplicate-licence text; every other id
        /// gets the generic invalid-licence text.
        /// </summary>
        private const int DuplicateLicenseMessageId = -2;

        /// <summary>
        /// Set by Dispose(bool) so that repeat calls return at once.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Shared simulation state that every handler here reads or writes; ReadDocument creates a
        /// new one if it is null.
        /// </summary>
        public SimData SimulationData { get; private set; }
        /// <summary>
        /// Reused across saves and cleared only in OnCloseDocument. A key that a later save skips
        /// therefore still carries the value from an earlier save, until a document closes.
        /// </summary>
        public ArchivableDictionary Dictionary { get; private set; }
        /// <summary>
        /// CloudZooLeaseIsValid on this object is set through setPluginLease, which OnLeaseChanged
        /// calls.
        /// </summary>
        public LicenseStatus pluginLease { get; private set; }

        /// <summary>
        /// Requests licensing through Rhino accounts; passed to GetLicense in OnLoad.
        /// </summary>
        private static LicenseCapabilities Capabilities => LicenseCapabilities.SupportsRhinoAccounts;

        public IxtaRoPlugIn()
        {
            // Set first so that the static lease callback can reach this object through Instance.
            Instance = this;

            if (SimulationData == null)
                SimulationData = new SimData();

            // The dictionary that WriteDocument fills is tagged with version MAJOR and a name.
            Dictionary = new ArchivableDictionary(MAJOR, "ParticleFlow");
            pluginLease = new LicenseStatus();
        }

        ///<summary>Gets the only instance of the IxtaRoPlugIn plug-in.</summary>
        public static IxtaRoPlugIn Instance { get; private set; }

        /// <summary>
        /// Called from OnLeaseChanged with the result of the lease check.
        /// </summary>
        public void setPluginLease(bool status)
        {
            pluginLease.CloudZooLeaseIsValid = status;
        }

        /// <summary>
        /// Requests a licence first, then hooks the document close, select and deselect-all events.
        /// </summary>
        protected override LoadReturnCode OnLoad(ref string errorMessage)
        {
            // If licensing fails, the load stops without a dialog and none of the events below are
            // hooked, so OnCloseDocument and the selection handlers never run.
            if(!GetLicense(Capabilities, null, OnValidateProductKey, OnLeaseChanged)) return LoadReturnCode.ErrorNoDialog;
            Rhino.RhinoDoc.CloseDocument += OnCloseDocument;
            Rhino.RhinoDoc.SelectObjects += SelectObjectsEvent;
            Rhino.RhinoDoc.DeselectAllObjects += DeselectAllObjectsEvent;
            return LoadReturnCode.Success;
        }

        /// <summary>
        /// Tears down the display for a closed document. Every conduit is disabled, the views
        /// redraw once so the drawings vanish, and then the arrow lists are emptied and the
        /// simulation data disposed. The single conduits are null-checked but the four arrow lists
        /// are not, so the code expects those lists to exist.
        /// </summary>
        private void OnCloseDocument(object sender, DocumentEventArgs e)
        {
            // Empties the save dictionary so that entries from this document are not written into
            // the next one.
            Dictionary.Clear();
            SimData.PointCloudConduit conduit = SimulationData.getConduit;
            SimData.LegendConduit legendConduit = SimulationData.getLegendConduit;
            SimData.TimeConduit timeConduit = SimulationData.GetTimeConduit;
            List<SimData.DrawArrowHeadsConduitCommon> inletArrows = SimulationData.m_inletArrowDraws;
            List<SimData.DrawArrowHeadsConduitCommon> beltArrows = SimulationData.m_beltArrowDraws;
            List<SimData.DrawArrowHeadsConduitCommon> rotArrows = SimulationData.m_rotationArrowDraws;
            List<SimData.DrawArrowHeadsConduitCommon> vibArrows = SimulationData.m_vibrationArrowDraws;
            SimData.InfoConduit infoConduit = SimulationData.GetInfoConduit;
            SimData.GeomInfoConduit geomConduit = SimulationData.GetGeomInfoConduit;
            SimData.RigidConduit rigidConduit = SimulationData.m_rigidConduit;
            SimData.WatermarkConduit watermarkConduit = SimulationData.m_watermarkConduit;
            if (conduit != null)
                conduit.Enabled = false;
            if (legendConduit != null)
                legendConduit.Enabled = false;
            if (timeConduit != null)
                timeConduit.Enabled = false;
            if (infoConduit != null)
                infoConduit.Enabled = false;
            if (geomConduit != null)
                geomConduit.Enabled = false;
            if (watermarkConduit != null)
                watermarkConduit.Enabled = false;
            inletArrows.ForEach(inlet => inlet.Enabled = false);
            beltArrows.ForEach(trans => trans.Enabled = false);
            rotArrows.ForEach(rot => rot.Enabled = false);
            vibArrows.ForEach(vib => vib.Enabled = false);
            if (rigidConduit != null)
                rigidConduit.Enabled = false;
            // Redraws while the conduits are disabled but still held, before the lists are cleared
            // and the data disposed.
            e.Document.Views.Redraw();
            inletArrows.Clear();
            beltArrows.Clear();
            rotArrows.Clear();
            vibArrows.Clear();
            SimulationData.Dispose();
            // Closes whichever Windows Forms form is active at this moment, if any.
            Form activeForm = Form.ActiveForm;
            activeForm?.Close();
            // Destroys the solver object held by SimulationData, if one is set.
            var flex = SimulationData.getFlex;
            if (flex != null)
                flex.Destroy();
        }

        /// <summary>
        /// Always asks Rhino to call WriteDocument, so every save stores plug-in data.
        /// </summary>
        protected override bool ShouldCallWriteDocument(FileWriteOptions options)
        {
            return true;
        }

        /// <summary>
        /// Writes the chunk version MAJOR.MINOR followed by one dictionary. Optional objects are
        /// set only when present, so ReadDocument tests each key. Each key must be decoded with the
        /// method that encoded it: protobuf for particles, restore points and rigid records,
        /// BinaryFormatter for the rest.
        /// </summary>
        protected override void WriteDocument(RhinoDoc doc, BinaryArchiveWriter archive, FileWriteOptions options)
        {
            archive.Write3dmChunkVersion(MAJOR, MINOR);
            var flex = SimulationData.getFlex;
            if (flex != null)
                Dictionary.Set("Flex", ObjectToByteArray(flex));
            // Particles are converted to FlexPartProto and stored with protobuf. ReadDocument
            // decodes this form only when the file version equals MAJOR.MINOR.
            List<FlexPartProto> partProtoList = SimulationData.GetParticle
                .ConvertAll(x => x.ConvertToFlexPartProto());
            Dictionary.Set("ParticlesInfo", ObjectToByteArrayProto(partProtoList));

            var flexGeom = SimulationData.getGeom;
            if (flexGeom != null)
                Dictionary.Set("Geom", ObjectToByteArray(flexGeom));
            var geomIds = SimulationData.GetGeomId;
            if (geomIds != null)
                Dictionary.Set("GeomIds", ObjectToByteArray(geomIds));
            var flexMesh = SimulationData.GetMesh;
            if (flexMesh != null)
                Dictionary.Set("Meshes", ObjectToByteArray(flexMesh));
            var flowInlets = SimulationData.GetFlowInlets;
            // Inlets are written only when at least one exists.
            if (flowInlets.Count > 0)
                Dictionary.Set("InletList", ObjectToByteArray(flowInlets));
            // Speed lists are written only when non-empty, and ReadDocument also ignores empty
            // ones, so an absent entry leaves whatever list SimData already holds.
            var transList = SimulationData.m_transList;
            if (transList.Count > 0)
                Dictionary.Set("TransList", ObjectToByteArray(transList));
            var rotList = SimulationData.m_rotList;
            if (rotList.Count > 0)
                Dictionary.Set("RotList", ObjectToByteArray(rotList));
            var vibList = SimulationData.m_vibList;
            if (vibList.Count > 0)
                Dictionary.Set("VibList", ObjectToByteArray(vibList));
            var allGeoms = SimulationData.GetAllGeoms;
            if (allGeoms.Count > 0)
                Dictionary.Set("AllGeoms", ObjectToByteArray(allGeoms));

            var beltArrow = SimulationData.GetBeltArrowLine;
            Dictionary.Set("BeltLine", beltArrow);

            var disBelts = SimulationData.GetTransGeom;
            if (disBelts != null)
                Dictionary.Set("DisBelts", ObjectToByteArray(disBelts));
            var disBeltDir = SimulationData.GetDisBeltDir;
            Dictionary.Set("DisBeltDir", disBeltDir);

            var wearIds = SimulationData.GetWearGeom;
            if (wearIds != null)
                Dictionary.Set("WearGeom", ObjectToByteArray(wearIds));
            var wearTrack = SimulationData.m_wearTrackBool;
            Dictionary.Set("WearTrack", wearTrack);

            var tick = SimulationData.GetTotalTick;
            // The tick count is saved only when positive, and ReadDocument applies it only when
            // positive, so a zero count keeps the value SimData already has.
            if (tick > 0.0)
                Dictionary.Set("TimeTick", tick);

            var viewGeomBox = SimulationData.GetViewBoxAdjust();
            // The adjustable view-box geometry and its object id are saved only once the id is
            // non-empty. An empty id is what makes RedrawAll build a new box from the meshes.
            if (System.Guid.Empty != viewGeomBox.viewBoxGeomId)
            {
                Dictionary.Set("ViewGeom", viewGeomBox.geom);
                Dictionary.Set("ViewGeomId", viewGeomBox.viewBoxGeomId);
            }

            var viewBox = SimulationData.GetViewBox;
            if(viewBox.IsValid)
                Dictionary.Set("ViewBox", viewBox);

            var visuals = SimulationData.m_visualColours;
            if (visuals != null)
                Dictionary.Set("Visuals", ObjectToByteArray(visuals));
            
            // Restore points go through protobuf and their rigid meshes through BinaryFormatter,
            // each under its own key.
            var restoreList = SimulationData.m_restorePoints;
            var restoreRigidMeshList = SimulationData.m_restoreRigidsMesh;
            if (restoreList != null)
                Dictionary.Set("Restore", ObjectToByteArrayProto(restoreList));
            if(restoreRigidMeshList != null)
                Dictionary.Set("RestoreMesh", ObjectToByteArray(restoreRigidMeshList));
            // The rigid block reads the static FlexClass.FlexBuffers.rigids list. The current
            // rigids and the originals from SimData are both written only when that list is
            // non-null. Each is stored as a protobuf record list plus mesh lists in the same
            // order, which ReadDocument pairs by index.
            var rigidList = FlexClass.FlexBuffers.rigids;
            var rigidsOrigList = SimulationData.GetOrigRigids;
            List<RigidBodyProto> rigidProtoList = new List<RigidBodyProto>();
            List<RigidBodyProto> rigidOrigProtoList = new List<RigidBodyProto>();
            List<Mesh> rigidMeshList = new List<Mesh>();
            List<Mesh> rigidMeshOwnOrigList = new List<Mesh>();
            List<Mesh> rigidMeshOrigList = new List<Mesh>();
            if (rigidList != null)
            {
                rigidList.ForEach(rigid =>
                {
                    var rigidProto = rigid.ConvertToProto();
                    rigidProtoList.Add(rigidProto);
                    // DuplicateMesh gives the serialized lists their own mesh copies rather than
                    // the live meshes.
                    rigidMeshList.Add(rigid.MeshMoved.DuplicateMesh());
                    rigidMeshOwnOrigList.Add(rigid.MeshOrig.DuplicateMesh());
                });
                // The original rigids store only their MeshOrig, under RigidsMeshOrig.
                rigidsOrigList.ForEach(rigid =>
                {
                    var rigidProto = rigid.ConvertToProto();
                    rigidOrigProtoList.Add(rigidProto);
                    rigidMeshOrigList.Add(rigid.MeshOrig.DuplicateMesh());
                });
                Dictionary.Set("Rigids", ObjectToByteArrayProto(rigidProtoList));
                Dictionary.Set("RigidsOrig", ObjectToByteArrayProto(rigidOrigProtoList));
                Dictionary.Set("RigidsMeshMoved", ObjectToByteArray(rigidMeshList));
                Dictionary.Set("RigidsMeshOwnOrig", ObjectToByteArray(rigidMeshOwnOrigList));
                Dictionary.Set("RigidsMeshOrig", ObjectToByteArray(rigidMeshOrigList));
            }

            var rigidsMassFlow = SimulationData.m_rigidsMassFlow;
            Dictionary.Set("RigidsMassFlow", rigidsMassFlow);

            var tonnage = SimulationData.m_tonnage;
            var density = SimulationData.m_bulkDensity;
            var inletBeltSpeed = SimulationData.m_inletBeltSpeed;
            var dischargeBeltSpeed = SimulationData.m_dischargeBeltSpeed;
            var matType = SimulationData.m_materialType;
            var frictionType = SimulationData.m_frictionType;
            var timeStepSelect = SimulationData.m_timeStepSelect;
            // Scalar settings are always written as plain dictionary values, and ReadDocument
            // reads them back with GetDouble or GetInteger.
            Dictionary.Set("Tonnage", tonnage);
            Dictionary.Set("BulkDensity", density);
            Dictionary.Set("InletSpeed", inletBeltSpeed);
            Dictionary.Set("BeltSpeed", dischargeBeltSpeed);
            Dictionary.Set("MaterialType", matType);
            Dictionary.Set("WallFrictionType", frictionType);
            Dictionary.Set("TimeStepSelect",timeStepSelect);
            // Written once after all keys are set, so the chunk holds the version followed by
            // exactly one dictionary.
            archive.WriteDictionary(Dictionary);
        }

        /// <summary>
        /// Restores SimData from the chunk that WriteDocument wrote. Existing meshes, particles,
        /// inlet particles and geometry are cleared first. Other fields are overwritten only when
        /// their key is present. Ends with RedrawAll, which calls GetTimeStep on the Flex object,
        /// so that object must be set by then.
        /// </summary>
        protected override void ReadDocument(RhinoDoc doc, BinaryArchiveReader archive, FileReadOptions options)
        {
            if (SimulationData == null)
                SimulationData = new SimData();
            else
            {
                SimulationData.ClearMesh();
                SimulationData.clearParticles();
                SimulationData.clearInletParticles();
                SimulationData.ClearGeom();
            }

            // Major and minor are kept to choose the particle format near the end.
            archive.Read3dmChunkVersion(out var major, out var minor);
            var dictionary = archive.ReadDictionary();

            if (dictionary.ContainsKey("Flex"))
            {
                // Like every BinaryFormatter entry here, this is deserialized through
                // DocumentTypesBinder.
                var flex = (FlexClass)ByteArrayToObjectRev2(dictionary.GetBytes("Flex"));
                SimulationData.SetFlex(flex);
                if (flex.getParticleSize() == 0)
                    flex.setParticleSize(30); //deal with the temporal wrong particle size...
            }

            // A Geom entry that decodes to null leaves the current geometry unset after the
            // earlier ClearGeom.
            if (dictionary.ContainsKey("Geom"))
            {
                var flexGeom = (FlexGeom)ByteArrayToObjectRev2(dictionary.GetBytes("Geom"));
                if (flexGeom != null)
                    SimulationData.SetGeom(flexGeom);
            }

            // Inlets replace the SimData list whenever the key exists, even if the stored list is
            // empty.
            if (dictionary.ContainsKey("InletList"))
            {
                var flowInlets = (List<FlowInlet>)ByteArrayToObjectRev2(dictionary.GetBytes("InletList"));
                SimulationData.SetAllInlets(flowInlets);
            }

            if (dictionary.ContainsKey("GeomIds"))
            {
                var geomIds = (List<string>)ByteArrayToObjectRev2(dictionary.GetBytes("GeomIds"));
                SimulationData.SetGeomId(geomIds);
            }

            // The decoded meshes are handed to setMeshes with the false flag and then passed on to
            // WriteMeshes.
            if (dictionary.ContainsKey("Meshes"))
            {
                var meshes = (List<Mesh>)ByteArrayToObjectRev2(dictionary.GetBytes("Meshes"));
                SimulationData.setMeshes(meshes, false);
                SimulationData.WriteMeshes(meshes);
            }

            if (dictionary.ContainsKey("TransList"))
            {
                var transList = (List<double>)ByteArrayToObjectRev2(dictionary.GetBytes("TransList"));
                if (transList.Count > 0)
                    SimulationData.m_transList = transList;
            }

            if (dictionary.ContainsKey("RotList"))
            {
                var rotList = (List<double>)ByteArrayToObjectRev2(dictionary.GetBytes("RotList"));
                if (rotList.Count > 0)
                    SimulationData.m_rotList = rotList;
            }

            if (dictionary.ContainsKey("VibList"))
            {
                var vibList = (List<Point2d>)ByteArrayToObjectRev2(dictionary.GetBytes("VibList"));
                if (vibList.Count > 0)
                    SimulationData.m_vibList = vibList;
            }

            if (dictionary.ContainsKey("AllGeoms"))
            {
                var allGeoms = (List<Geoms>)ByteArrayToObjectRev2(dictionary.GetBytes("AllGeoms"));
                if (allGeoms.Count > 0)
                {
                    var id = 0;
                    // If more than one geometry has id 0, every geometry is renumbered by its list
                    // position. Example: ids 0,0,4 become 0,1,2, while ids 0,3,5 stay as they are
                    // because only one of them is 0.
                    var idOccurrence = allGeoms.FindAll(g => g.geomId == 0);
                    if (idOccurrence.Count > 1)
                        allGeoms.ForEach(geom =>
                        {
                            geom.geomId = id;
                            id++;
                        });
                    SimulationData.SetAllGeoms(allGeoms);
                }
            }

            if (dictionary.ContainsKey("WearGeom"))
            {
                var wearGeom = (List<string>) ByteArrayToObjectRev2(dictionary.GetBytes("WearGeom"));
                if (wearGeom != null && wearGeom.Count > 0)
                {
                    SimulationData.SetWearGeom(wearGeom);
                    // The wear list is also pushed into the FlexGeom returned by getGeom, which
                    // the code expects to have been set from the Geom key above.
                    SimulationData.getGeom.SetWearGeom(wearGeom);
                }
            }

            if (dictionary.ContainsKey("TimeTick"))
            {
                var tick = dictionary.GetDouble("TimeTick");
                if (tick > 0.0)
                    SimulationData.setTotalTick(tick);
            }

            if (dictionary.ContainsKey("ViewGeom"))
            {
                // ViewGeom and ViewGeomId are written together, so only ViewGeom is tested before
                // both are read. The geometry comes back through the dictionary indexer and is
                // cast to GeometryBase.
                GeometryBase viewGeom = (GeometryBase)dictionary["ViewGeom"];
                Guid viewId = dictionary.GetGuid("ViewGeomId");
                SimulationData.GetViewBoxAdjust().geom = viewGeom;
                SimulationData.GetViewBoxAdjust().viewBoxGeomId = viewId;
            }

            if (dictionary.ContainsKey("ViewBox"))
            {
                var viewBox = (BoundingBox)dictionary["ViewBox"];
                SimulationData.SetViewBox(viewBox);
            }

            if (dictionary.ContainsKey("Visuals"))
            {
                var visualColours = (SimData.VisualColours)ByteArrayToObjectRev2(dictionary.GetBytes("Visuals"));
                if (visualColours != null)
                    SimulationData.m_visualColours = visualColours;
            }

            // Restore records are protobuf; a null result leaves m_restorePoints as it was.
            if (dictionary.ContainsKey("Restore"))
            {
                var restoreList = ByteArrayToObjectProto<List<RestoreClass>>(dictionary.GetBytes("Restore"));
                if (restoreList != null)
                {
                    // Any record whose particle or rigid collection comes back null is passed to
                    // Initialise, with 0 for particles and 1 for rigids, before the list is
                    // stored.
                    restoreList.ForEach(restore =>
                    {
                        if (restore.GetParticles == null)
                            restore.Initialise(0);
                        if (restore.GetRigids == null)
                            restore.Initialise(1);
                    });
                    SimulationData.m_restorePoints = restoreList;
                }
            }
                
            
            // The rigid meshes for restore points are stored separately with BinaryFormatter and
            // replace m_restoreRigidsMesh only when they decode to a list.
            if (dictionary.ContainsKey("RestoreMesh"))
            {
                var restoreMeshList = (List<RestoreRigidMesh>)ByteArrayToObjectRev2(dictionary.GetBytes("RestoreMesh"));
                if (restoreMeshList != null)
                {
                    SimulationData.m_restoreRigidsMesh = restoreMeshList;
                }
            }
                

           // All three keys are needed. The moved and own-original mesh lists are indexed in step
           // with the record list, so each must hold at least as many entries as there are
           // records. The result replaces the static FlexClass.FlexBuffers.rigids list.
           if (dictionary.ContainsKey("Rigids") && dictionary.ContainsKey("RigidsMeshMoved") && dictionary.ContainsKey("RigidsMeshOwnOrig"))
            {
                var rigidsProtoList = ByteArrayToObjectProto<List<RigidBodyProto>>(dictionary.GetBytes("Rigids"));
                List<RigidBody> rigidList = new List<RigidBody>();
                var rigidMeshMovedList = (List<Mesh>)ByteArrayToObjectRev2(dictionary.GetBytes("RigidsMeshMoved"));
                var rigidMeshOwnOrigList = (List<Mesh>)ByteArrayToObjectRev2(dictionary.GetBytes("RigidsMeshOwnOrig"));
                if (rigidsProtoList != null)
                {
                    int index = 0;
                    rigidsProtoList.ForEach(rigidProto =>
                    {
                        // The index counter pairs record n with mesh n. ForEach runs in list
                        // order, so the pairing follows the order that WriteDocument used.
                        RigidBody rigid = rigidProto.ConvertToRigidOrig(rigidMeshMovedList[index], rigidMeshOwnOrigList[index]);
                        rigidList.Add(rigid);
                        index++;
                    });
                    FlexClass.FlexBuffers.rigids  = rigidList;
                }
            }

            // Originals are rebuilt with their single stored mesh given for both mesh arguments.
            // SetOrigRigids runs even when the records decode to null, and in that case it
            // receives an empty list.
            if (dictionary.ContainsKey("RigidsOrig") && dictionary.ContainsKey("RigidsMeshOrig"))
            {
                var rigidsOrigProtoList = ByteArrayToObjectProto<List<RigidBodyProto>>(dictionary.GetBytes("RigidsOrig"));
                List<RigidBody> rigidOrigList = new List<RigidBody>();
                var rigidMeshOrigList = (List<Mesh>) ByteArrayToObjectRev2(dictionary.GetBytes("RigidsMeshOrig"));
                if (rigidsOrigProtoList != null)
                {
                    int index = 0;
                    rigidsOrigProtoList.ForEach(rigidProto =>
                    {
                        RigidBody rigid = rigidProto.ConvertToRigidOrig(rigidMeshOrigList[index], rigidMeshOrigList[index]);
                        rigidOrigList.Add(rigid);
                        index++;
                    });
                }

                Instance.SimulationData.SetOrigRigids(rigidOrigList);
            }
            
            // Each scalar setting is applied only if its key exists; otherwise the SimData field
            // keeps its current value.
            if (dictionary.ContainsKey("RigidsMassFlow"))
                SimulationData.m_rigidsMassFlow = dictionary.GetDouble("RigidsMassFlow");
            if (dictionary.ContainsKey("WearTrack"))
            {
                var wearTrack = dictionary.GetBool("WearTrack");
                SimulationData.m_wearTrackBool = wearTrack;
            }

            if (dictionary.ContainsKey("Tonnage"))
                SimulationData.m_tonnage = dictionary.GetDouble("Tonnage");
            if (dictionary.ContainsKey("InletSpeed"))
                SimulationData.m_inletBeltSpeed = dictionary.GetDouble("InletSpeed");
            if (dictionary.ContainsKey("BeltSpeed"))
                SimulationData.m_dischargeBeltSpeed = dictionary.GetDouble("BeltSpeed");
            // The belt line and direction are read from the belt entries.
            if (dictionary.ContainsKey("DisBelts"))
            {
                // The transport geometry list in SimData is emptied and refilled in place rather
                // than replaced.
                SimulationData.GetTransGeom.Clear();
                SimulationData.GetTransGeom.AddRange((List<Geoms>)ByteArrayToObjectRev2(dictionary.GetBytes("DisBelts")));
            }
            if (dictionary.ContainsKey("BulkDensity"))
                SimulationData.m_bulkDensity = dictionary.GetDouble("BulkDensity");
            if (dictionary.ContainsKey("MaterialType"))
                SimulationData.m_materialType = dictionary.GetInteger("MaterialType");
            if (dictionary.ContainsKey("WallFrictionType"))
                SimulationData.m_frictionType = dictionary.GetInteger("WallFrictionType");
            if (dictionary.ContainsKey("TimeStepSelect"))
                SimulationData.m_timeStepSelect = dictionary.GetInteger("TimeStepSelect");
            
            // The particle format depends on the file version. Version 2.0 uses protobuf
            // FlexPartProto records, major 1 uses a BinaryFormatter list of FlexPart, and any
            // other version loads no particles. A major-2 file with a different minor also falls
            // through and loads none.
            if (major == MAJOR && minor == MINOR)
            {
                if (dictionary.ContainsKey("ParticlesInfo"))
                {
                    var flexPartProtoInfo = ByteArrayToObjectProto<List<FlexPartProto>>(dictionary.GetBytes("ParticlesInfo"));
                    List<FlexPart> flexParticleConvert = flexPartProtoInfo
                        .ConvertAll(x => x.ConvertToFlexPart());
                    // An empty list leaves SimData without particles, since they were cleared at
                    // the start.
                    if (flexParticleConvert.Count > 0)
                            SimulationData.SetParticles(flexParticleConvert);
                }
            }
            else if (major == 1)
            {
                if (dictionary.ContainsKey("ParticlesInfo"))
                {
                    var flexParticle = (List<FlexPart>)ByteArrayToObjectRev2(dictionary.GetBytes("ParticlesInfo"));
                    if (flexParticle.Count > 0) 
                        SimulationData.SetParticles(flexParticle);
                }
            }
            
            RedrawAll(doc);
        }
        
        
        /// <summary>
        /// Convert an object to a byte array
        /// </summary>
        /// <param name="obj">The object to be converted</param>
        /// <returns></returns>
        public static byte[] ObjectToByteArray(object obj)
        {
            // The bytes produced here are read back by ByteArrayToObjectRev2 or ByteArrayToObject,
            // both through DocumentTypesBinder.
            BinaryFormatter bf = new BinaryFormatter();
            using (var ms = new MemoryStream())
            {
                bf.Serialize(ms, obj);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Convert a byte array to an Object
        /// </summary>
        /// <param name="arrBytes"></param>
        /// <returns></returns>
        public static object ByteArrayToObject(byte[] arrBytes)
        {
            // Copies the bytes into a growable stream and rewinds to the start before
            // deserializing. It yields the same object as ByteArrayToObjectRev2, which wraps the
            // array directly.
            using (var memStream = new MemoryStream())
            {
                var binForm = new BinaryFormatter { Binder = new DocumentTypesBinder() };
                memStream.Write(arrBytes, 0, arrBytes.Length);
                memStream.Seek(0, SeekOrigin.Begin);
                var obj = binForm.Deserialize(memStream);
                return obj;
            }
        }

        /// <summary>
        /// Used for every BinaryFormatter entry in ReadDocument. The stream reads straight from the
        /// given array without copying it.
        /// </summary>
        public static object ByteArrayToObjectRev2(byte[] arrBytes)
        {
            BinaryFormatter binForm = new BinaryFormatter { Binder = new DocumentTypesBinder() };
            using (var memStream = new MemoryStream(arrBytes))
            {
                var obj = binForm.Deserialize(memStream);
                return obj;
            }
        }

        /// <summary>
        /// Lets the document data create only the types that it holds: the plug-in's and Rhino's
        /// own, numbers, text, ids, colours and lists of them. Any other type in a file is refused.
        /// </summary>
        private sealed class DocumentTypesBinder : SerializationBinder
        {
            /// <summary>
            /// Generic definitions that a type may be built from: lists, dictionaries, their
            /// key-value pairs, and the comparer type behind
            /// EqualityComparer&lt;string&gt;.Default, which a serialized string-keyed Dictionary
            /// carries.
            /// </summary>
            private static readonly Type[] s_lists = { typeof(List<>), typeof(Dictionary<,>), typeof(KeyValuePair<,>), EqualityComparer<string>.Default.GetType().GetGenericTypeDefinition() };

            /// <summary>
            /// Type.GetType is called with throwOnError true, so a name that does not resolve
            /// throws before the Allowed check. A resolved type that fails Allowed throws
            /// SerializationException, which aborts the whole Deserialize call.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName, true);
                if (!Allowed(type))
                    throw new SerializationException("The document holds data of an unknown type: " + typeName);
                return type;
            }

            /// <summary>
            /// Checks recursively: arrays by their element type, generics by their definition and
            /// by every type argument. Example: List&lt;Mesh&gt; passes because List&lt;&gt; is
            /// listed and Mesh comes from the RhinoCommon assembly. List&lt;object&gt; fails
            /// because object matches none of the rules.
            /// </summary>
            private static bool Allowed(Type type)
            {
                if (type.IsArray)
                    return Allowed(type.GetElementType());
                if (type.IsGenericType)
                    return s_lists.Contains(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(Allowed);
                return type.Assembly == typeof(IxtaRoPlugIn).Assembly || type.Assembly == typeof(GeometryBase).Assembly
                    || type.IsPrimitive || type == typeof(string) || type == typeof(Guid) || type == typeof(Color);
            }
        }

        /// <summary>
        /// protobuf-net counterpart of ObjectToByteArray, used for the particle, restore-point and
        /// rigid record lists.
        /// </summary>
        public static byte[] ObjectToByteArrayProto(object obj)
        {
            using (var ms = new MemoryStream())
            {
                Serializer.Serialize(ms,obj);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Returns null when data is null, which the restore and rigid paths in ReadDocument check
        /// for. Otherwise it decodes a T from the bytes.
        /// </summary>
        public static T ByteArrayToObjectProto<T>(byte[] data) where T : class
        {
            if (data == null)
            {
                return null;
            }
            using (MemoryStream stream = new MemoryStream(data))
            {
                return Serializer.Deserialize<T>(stream);
            }
        }

        /// <summary>
        /// Rebuilds every viewport conduit from the current SimData and then redraws. It needs
        /// getFlex to be set and the time, watermark, info, rigid and legend conduits to exist,
        /// because none of them is null-checked here.
        /// </summary>
        public void RedrawAll(RhinoDoc doc)
        {
            var flex = SimulationData.getFlex;
            var tick = SimulationData.GetTotalTick; //the tick has used.
            var dt = flex.GetTimeStep();
            // Elapsed time is ticks times the step: 40 ticks at a step of 0.25 give "Time: 10 s".
            var readTime = tick * dt;

            SimData.TimeConduit readTimeConduit = SimulationData.GetTimeConduit;
            SimData.WatermarkConduit watermarkConduit = SimulationData.m_watermarkConduit;
            readTimeConduit.m_text = "Time: " + readTime + " s";
            readTimeConduit.Enabled = true;
            watermarkConduit.Enabled = true;

            SimData.InfoConduit infoConduit = SimulationData.GetInfoConduit;
            var matType = SimulationData.m_materialType;
            infoConduit.m_text = "Material No. " + matType + "\n";
            // The material number maps to a flow label: 1 or less is very free-flowing, 2 to 3
            // free-flowing, 4 to 6 moderately cohesive, 7 to 8 cohesive, 9 very cohesive, and 10
            // or more no-flow. Example: 5 fails the first two tests and passes matType < 7.
            if (matType <= 1)
                infoConduit.m_text += "Very Free-flowing";
            else if (matType <= 3)
                infoConduit.m_text += "Free-flowing";
            else if (matType < 7)
                infoConduit.m_text += "Moderately \nCohesive";
            else if (matType < 9)
                infoConduit.m_text += "Cohesive";
            else if (matType == 9)
                infoConduit.m_text += "Very Cohesive";
            else
                infoConduit.m_text += "No-flow";
            infoConduit.Enabled = true;

            var particles = SimulationData.GetParticle;
            var rigidsFlex = FlexClass.FlexBuffers.rigids;

            // get the partical and rigid body overlap in a given box
            if (particles.Count>0 || (rigidsFlex.Count>0)) 
            {
                // Particle and rigid drawing happens only when there is something to draw.
                // rigidsFlex is read without a null check, so the static rigid list must exist.
                DisplayBitmapDrawList bmDrawList = new DisplayBitmapDrawList();
                
                SimData.ViewBoxGeom viewGeom = SimulationData.GetViewBoxAdjust();
                // in case the viewGeom hasn't been assigned GUID
                if (System.Guid.Empty == viewGeom.viewBoxGeomId)
                {
                    // With no view-box object, a box is built as the union of all mesh bounding
                    // boxes. It is stored in SimData, added to the document as a Brep and moved
                    // onto a dedicated layer, which is created in AliceBlue if it does not yet
                    // exist.
                    BoundingBox setBox = new BoundingBox();
                    var allMeshes = SimulationData.GetMesh;
                    foreach (Mesh m in allMeshes)
                    {
                        BoundingBox curBox = m.GetBoundingBox(true);
                        setBox.Union(curBox);
                    }
                    SimulationData.SetViewBox(setBox);
                    // set the new viewBoxGeom
                    Brep viewBox = setBox.ToBrep();
                    var guid = doc.Objects.Add(viewBox);
                    SimulationData.SetViewBoxAdjust(viewBox, guid);
                    viewGeom.geom = viewBox;
                    //move new ViewBox to a new layer
                    var layerName = "NorleTro_viewBox";
                    var viewBoxLayer = doc.Layers.FindName(layerName);
                    var viewBoxLayerIndex = 0;
                    if (null == viewBoxLayer)
                    {
                        viewBoxLayerIndex = doc.Layers.Add(layerName, Color.AliceBlue);
                    }
                    else
                    {
                        viewBoxLayerIndex = viewBoxLayer.Index;
                    }

                    // The object is looked up again by the id returned from Add, so that its layer
                    // attribute can be changed and committed.
                    var rhinoObj = doc.Objects.FindId(guid);
                    rhinoObj.Attributes.LayerIndex = viewBoxLayerIndex;
                    rhinoObj.CommitChanges();
                }
                // The view geometry must be a Brep here. Its first three vertices define a plane
                // and all its vertices are fitted into a Box on that plane, so particles and
                // rigids are tested against an oriented box.
                var brepVertex = ((Brep) viewGeom.geom).Vertices;
                Plane boxPlane = new Plane(brepVertex[0].Location, brepVertex[1].Location, brepVertex[2].Location);
                var listPoint3d = new List<Point3d>();
                foreach (var vertex in brepVertex)
                {
                    listPoint3d.Add(vertex.Location);
                }
                Box newBox = new Box(boxPlane, listPoint3d);

                // get the range of particle Euclidean magnitudes
                ConcurrentBag<SimData.ParticleDrawData> allPartDraw = new ConcurrentBag<SimData.ParticleDrawData>();
                // Particles inside the box are processed in parallel. For each one the speed is
                // the length of its velocity vector, velocityColorTurbo turns it into a colour,
                // and its index i is kept. Example: velocity (3,4,0) gives speed 5.
                Parallel.For(0, particles.Count, i =>
                {
                    var particle = particles[i];
                    SimData.ParticleDrawData partInfo = new SimData.ParticleDrawData();
                    var speed = 0.0;
                    if (newBox.Contains(particle.Position))
                    {
                        partInfo.position = particle.Position;
                        speed = Math.Sqrt(Math.Pow(particle.Velocity.X, 2)
                                           + Math.Pow(particle.Velocity.Y ,2 )
                                           + Math.Pow(particle.Velocity.Z ,2));
                        partInfo.color = Color.FromArgb(SimulationData.velocityColorTurbo(speed));
                        partInfo.i = i;
                        allPartDraw.Add(partInfo);
                    }
                });

                //order the list again to make sure they are in the same sequence
                var orderedPartDraw = allPartDraw.OrderBy(x => x.i).ToList();
                // Nodes and colours come from the same ordered list, so entry n of each belongs to
                // the same particle.
                var nodes = orderedPartDraw.ConvertAll(x => x.position);
                var colours = orderedPartDraw.ConvertAll(x => x.color);

                bmDrawList.SetPoints(nodes,colours);    // SetPoints does not allow multi threads
                // A new point-cloud conduit is made on each call and handed to SetConduit, which
                // is where OnCloseDocument later finds it to disable.
                var conduit = new SimData.PointCloudConduit();
                conduit.bmDrawList = bmDrawList;
                conduit.Enabled = true;
                SimulationData.SetConduit(conduit);

                // draw the rigids
                var rigidConduit = SimulationData.m_rigidConduit;
                // Each rigid whose shape centre lies in the box adds a copy of its moved mesh to
                // one combined mesh for the rigid conduit. A rigid that is partly inside the box
                // but centred outside it is left out.
                Mesh allMesh = new Mesh();
                rigidsFlex.ForEach(rigid =>
                {
                    if (newBox.Contains(rigid.GetShapeCenterPoint()))
                    {
                        allMesh.Append(rigid.MeshMoved.DuplicateMesh());
                    }
                });
                rigidConduit.m_mesh =  allMesh;
                rigidConduit.Enabled = true;
                var legendConduit = SimulationData.getLegendConduit;
                legendConduit.Enabled = true;
            }
            
            // Creating the arrow heads
            var allInlets = SimulationData.GetFlowInlets;
            // Only inlets with an arrow length above zero get an arrow conduit, and the new list
            // replaces m_inletArrowDraws.
            var inletDrawList = new List<SimData.DrawArrowHeadsConduitCommon>();
            allInlets.ForEach(inlet =>
            {
                var inletArrow = inlet.GetInletArrow;
                if(inletArrow.Length > 0.0)
                {
                    SimData.DrawArrowHeadsConduitCommon inletDraw = new SimData.DrawArrowHeadsConduitCommon(inletArrow, 20, 0.0);
                    inletDraw.Enabled = true;
                    inletDrawList.Add(inletDraw);
                }
            });
            SimulationData.m_inletArrowDraws = inletDrawList;
            
            var geomList = SimulationData.GetAllGeoms;
            var rotSpeedList = SimulationData.m_rotList;
            var transSpeedList = SimulationData.m_transList;
            var vibList = SimulationData.m_vibList;
            var transList = new List<SimData.DrawArrowHeadsConduitCommon>();
            // For each row index of the translation speed list, the first geometry with that
            // m_rowIndex supplies the arrow. Example: three speeds and geometries with row indices
            // 0 and 2 give two arrows. Rotation and vibration follow the same pattern with
            // m_rotRowIndex and m_vibRowIndex.
            for (int i = 0; i < transSpeedList.Count; i++)
            {
                var findTrans = geomList.Find(g => g.m_rowIndex == i);
                if (findTrans != null)
                {
                    var transArrow = new SimData.DrawArrowHeadsConduitCommon(findTrans.GetArrow, 20, 0.0);
                    transArrow.Enabled = true;
                    transList.Add(transArrow);
                }
            }
            SimulationData.m_beltArrowDraws = transList;
            var rotList = new List<SimData.DrawArrowHeadsConduitCommon>();
            for (int i = 0; i < rotSpeedList.Count; i++)
            {
                var findRot = geomList.Find(g => g.m_rotRowIndex == i);
                if (findRot != null)
                {
                    var rotArrow = new SimData.DrawArrowHeadsConduitCommon(findRot.GetArrow, 20, 0.0);
                    rotArrow.Enabled = true;
                    rotList.Add(rotArrow);
                }
            }
            SimulationData.m_rotationArrowDraws = rotList;
            var vibDrawList = new List<SimData.DrawArrowHeadsConduitCommon>();
            for (int i = 0; i < vibList.Count; i++)
            {
                var findVib = geomList.Find(g => g.m_vibRowIndex == i);
                if (findVib != null)
                {
                    var vibArrow = new SimData.DrawArrowHeadsConduitCommon(findVib.GetArrow, 20, 0.0);
                    vibArrow.Enabled = true;
                    vibDrawList.Add(vibArrow);
                }
            }
            SimulationData.m_vibrationArrowDraws = vibDrawList;
            // One redraw at the end shows every conduit enabled above.
            doc.Views.Redraw();
        }
        
        
        
        /// <summary>
        /// Runs for both selection and deselection but acts only when e.Selected is true. The text
        /// is reset on each call, so it lists only the geometries matched among this event's
        /// objects. Clearing the text on deselect-all is left to DeselectAllObjectsEvent.
        /// </summary>
        private void SelectObjectsEvent(object sender, RhinoObjectSelectionEventArgs e)
        {
            // in conduit drawing, add the selection feature to show the chosen geom info
            var geomList = SimulationData.GetAllGeoms;
            var geomConduit = SimulationData.GetGeomInfoConduit;
            var rhinoDoc = e.Document;
            if (e.Selected)
            {
                geomConduit.m_text = String.Empty;
                foreach (RhinoObject rhinoObj in e.RhinoObjects)
                {
                    var curId = rhinoObj.Id;
                    // Matches on the Rhino object guid stored in m_guid; objects that are not
                    // simulation geometries add nothing.
                    var findGeom = geomList.FindIndex(m => m.m_guid == curId);
                    if (findGeom > -1)
                    {
                        var geom = geomList[findGeom];
                        geomConduit.m_text += "Geometry No. " + geom.geomId + "\n";
                    }
                }
                geomConduit.Enabled = true;
                rhinoDoc.Views.Redraw();
            }
        }

        /// <summary>
        /// Empties and hides the geometry text conduit when all objects are deselected.
        /// </summary>
        private void DeselectAllObjectsEvent(object sender, RhinoDeselectAllObjectsEventArgs e)
        {
            var geomConduit = SimulationData.GetGeomInfoConduit;
            var rhinoDoc = e.Document;
            geomConduit.m_text = String.Empty;
            geomConduit.Enabled = false;
            rhinoDoc.Views.Redraw();
        }
        
        private ValidateResult OnValidateProductKey(string productKey, out LicenseData licenseData)
        {
            licenseData = new LicenseData();
            return ValidateResult.Success;
        }

        /// <summary>
        /// Static lease callback. With neither a lease id nor a product id, the lease is marked
        /// invalid and the limits are left alone. Otherwise the lease is marked valid, the edition
        /// goes to SimData, and the edition name sets the FlexClass particle and rigid limits. An
        /// edition other than Free, Basic or Commercial keeps the limits already set.
        /// </summary>
        static void OnLeaseChanged(LicenseLeaseChangedEventArgs args, out Icon icon)
        {
            // The out icon is assigned first, so both return paths supply it.
            icon = ProductIcon;
            var plugIn = IxtaRoPlugIn.Instance;
            if (args.Lease.LeaseId == null && args.Lease.ProductId == null)
            {
                plugIn.setPluginLease(false);
                return;
            }

            plugIn.setPluginLease(true);
            // when validated, set the edition notice into SimData class for later on check 
            plugIn.SimulationData.SetEdition(args.Lease.ProductEdition);
            var licenseEdition = args.Lease.ProductEdition;

            switch (licenseEdition)
            {
                // Example: a Basic lease sets limits of 65000 particles and 100 rigids.
                case "Free":
                    FlexClass.maxParticlesLimit = 30000;
                    FlexClass.maxRigidsLimit = 10;
                    break;
                case "Basic":
                    FlexClass.maxParticlesLimit = 65000;
                    FlexClass.maxRigidsLimit = 100;
                    break;
                case "Commercial":
                    FlexClass.maxParticlesLimit = 500000000;
                    FlexClass.maxRigidsLimit = 500000000;
                    break;
            }
            
        }

        /// <summary>
        /// Called when the license system needs a detailed message for a give message ID.
        /// This function is optional.
        /// </summary>
        public string FormatErrorMessage(int messageID, System.Globalization.CultureInfo locale)
        {
            string message = null;

            switch (messageID)
            {
                case DuplicateLicenseMessageId:
                    message = "This licence has already been added. Please contact support@vendor.example.";
                    break;

                default:
                    message = "The licence is invalid.";
                    break;
            }

            return message;
        }
        
        /// <summary>
        /// Builds the icon returned to the lease callback. The 32-pixel size is passed through
        /// Dpi.ScaleInt, and an embedded icon resource is loaded at the result.
        /// </summary>
        private static Icon ProductIcon
        {
            get
            {
                const int iconSizeNormallyDisplayed = 32; //Normally Rhino uses 32x32 icons for product ui
                var dpiDefault = RhinoWindows.Forms.Dpi.ScaleInt(iconSizeNormallyDisplayed);

                var icon =  DrawingUtilities.LoadIconWithScaleDown("ProjetX.EmbeddedResources.Norletro.ico", dpiDefault, null);
                return icon;
            }
        }

        #region " Dispose pattern IDisposable Implementation "

        /// <summary>
        /// Finalizer path; passes false to the shared Dispose(bool).
        /// </summary>
        ~IxtaRoPlugIn()
        {
            Dispose(false);
        }

        /// <summary>
        /// Suppresses finalization once the explicit dispose path has run.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only records that disposal happened; any later call returns at once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;
            _disposed = true;
        }

        #endregion
    }
}
