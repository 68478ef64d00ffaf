using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;

namespace IxtaRo
{
    /// <summary>
    /// Contains all information about the collider mesh in the environment. 
    /// <para>Default position and orientation of the mesh, their guids and id is being recorded at the point the  
    /// mesh is added to the standalone environments. </para>
    /// </summary>
    [Serializable]
    public class Geoms
    {
       
        /// <summary>
        /// Belt conveyor direction, returned through GetDirection.
        /// </summary>
        private Vector3d m_disBeltVector;
        private Line m_beltArrowLine;         // The m_beltArrowLine is for display in the simulation viewport 
        public double m_speed { get; set; }
        
        private List<Mesh> m_meshes;

        //--- Vibratory Plate Simulation attributes
        public bool m_trans_bool { get; set; }      // If the mesh is simulating translation motion of vibratory plate
        /// <summary>
        /// Used as the centre of rotation when the mesh spins about its own axis.
        /// </summary>
        public Point3d m_shapeCenter { get; set; }  // This attribute is stores the centre of the solid mesh (used for rotation axis in our simulation)
        
        //--- Eccentric Plate Motion
        public double m_rotationalSpeed { get; set; }
        public Vector3d m_rotationAxis { get; set; }
        public bool m_rot_bool { get; set; }        // If the mesh is simulating rotational motion
        public Point3d m_rotCenter { get; set; }

        // Gyrator attributes
        public double m_rotRadius { get; set; }     // The radius from centre of the object to the eccentric rotation centre
        
        //--- Vibratory Plate Attributes
        public double m_frequency { get; set; }          // f = frequency input is required
        public double m_amplitude { get; set; }          // y_0 = mm = amplitude input is required 
        public Vector3d m_vibrationDir { get; set; }     // Need to know the direction the mesh is going to vibrate
        public bool m_vib_bool { get; set; }             // If the mesh is simulating with translating motion

        public Guid m_guid { get; set; }
        public int m_meshIndex { get; set; }

        /// <summary>
        /// Row indices start at -1, which marks a mesh that has not been assigned a row for that
        /// motion.
        /// </summary>
        public int m_rowIndex { get; set; }         // For rotation about its own axis
        public int m_rotRowIndex { get; set; }      // For Eccentric movement
        public int m_vibRowIndex { get; set; }

        public Point2d m_wear { get; set; }
        public WearTrack m_wearTrack { get; set; }

        public BoundingBox m_localBox { get; set; }

        /// <summary>
        /// For an entry made from one mesh: the entries of the Rhino object that it was made from.
        /// </summary>
        public List<Geoms> m_parent { get; set; }
        public Color m_originalRigidColour { get; set; }


        /// <summary>
        /// A value of -1 means no id has been assigned yet.
        /// </summary>
        public int geomId { get; set; }

        public Geoms()
        {
            m_speed = 0;
            m_beltArrowLine = new Line();
            m_disBeltVector = new Vector3d();

            m_guid = Guid.Empty;
            m_meshIndex = -1;
            m_wear = new Point2d();
            m_meshes = new List<Mesh>();

            m_rowIndex = -1;

            //--- Vibratory Plate Simulation
            m_trans_bool = false;
            m_shapeCenter = new Point3d();
            m_wearTrack = new WearTrack();
           
            //--- Eccentric Plate Motion
            m_rotationalSpeed = 0;
            m_rotationAxis = new Vector3d();
            m_rotCenter = new Point3d();

            // Gyrator plate
            m_frequency = 10;                   // Typical frequency in hertz    
            m_amplitude = 100;                  // Typical amplitude in mm 
            m_vibrationDir = new Vector3d();
            m_vib_bool = false;
            m_localBox = new BoundingBox();

            m_rot_bool = false;
            m_rotRadius = 0;
            m_rowIndex = -1;
            m_rotRowIndex = -1;
            m_vibRowIndex = -1;

            geomId = -1;
            m_parent = new List<Geoms>();
        }

        /// <summary>
        /// Sets the entry back to no motion: no belt, rotation or vibration, and no motion rows.
        /// </summary>
        public void ClearAll()
        {
            m_speed = 0;
            m_disBeltVector = new Vector3d();
            m_beltArrowLine = new Line();
            m_trans_bool = false;
            m_rotationalSpeed = 0;
            m_rotationAxis = new Vector3d();
            m_rot_bool = false;
            m_vib_bool = false;
            m_rowIndex = -1;
            m_rotRowIndex = -1;
            m_vibRowIndex = -1;
        }

        /// <summary>
        /// This function is used to set the general belt conveyor arrow that is being plot
        /// in the simulation view port
        /// </summary>
        /// <param name="arrow"> The arrow line </param>
        public void SetArrow(Line arrow)
        {
            m_beltArrowLine = arrow;
        }

        /// <summary>
        /// This function is used return the Arrow line
        /// </summary>
        public Line GetArrow
        {
            get { return m_beltArrowLine; }
        }


        /// <summary>
        /// This function is used to set the direction of the belt conveyor movement
        /// </summary>
        /// <param name="dir"> The direction of the belt conveyor movement </param>
        public void SetDirection(Vector3d dir)
        {
            m_disBeltVector = dir;
        }

        /// <summary>
        /// This function is used to return the direction of the belt conveyor movement
        /// </summary>
        public Vector3d GetDirection
        {
            get { return m_disBeltVector; }
        }

       /// <summary>
        /// This function is with a feature that can set the collider mesh
       /// </summary>
       /// <param name="meshes"> The collider meshes </param>
        public void SetMeshes(List<Mesh> meshes)
        {
            // The list is stored by reference, so later changes made by the caller also show up
            // here.
            m_meshes = meshes;
        }
        /// <summary>
        /// This function is used to return the collider mesh that will be used from 
        /// the simulation.
        /// </summary>
        public List<Mesh> GetMeshes
        {
            get { return m_meshes; }
        }

        /// <summary>
        /// This function is used to add a submesh to the collider meshes.
        /// </summary>
        /// <param name="mesh"> The mesh to add </param>
        public void AddMesh(Mesh mesh)
        {
            // The list is never null after the constructor, but SetMeshes can replace it with
            // null.
            m_meshes.Add(mesh);
        }
    }
}
