/*
 * Declares the managed bindings to the Flex physics runtime and its extensions library, plus one
 * Win32 call. Static extern methods cross into the native DLLs with the Cdecl convention, while
 * the nested enums and structs mirror native flag values and memory layouts so they can be passed
 * by value or through IntPtr. A caller goes from NvFlexInit, which yields a library handle, to
 * NvFlexCreateSolver, then to buffers allocated, mapped and unmapped on that library and handed to
 * the solver's Set and Get calls, with NvFlexUpdateSolver stepping the solver forward. Struct
 * sizes declared here must match the native layouts byte for byte, because the native side reads
 * every field at a fixed offset.
 */
using System;
using System.Runtime.InteropServices;

using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.Input;

namespace IxtaRo
{
    class UnsafeNativeMethods
    {
        /// <summary>
        /// The private constructor keeps the class from being instantiated, so its members are
        /// reached only through the type name.
        /// </summary>
        private UnsafeNativeMethods()
        {
        }

        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void NvFlexErrorCallback(NvFlexErrorSeverity type, string msg, string file, int line);
        
        /// <summary>
        /// Packs a group and flag bits into one Int32 laid out by the NvFlexPhase masks below; the
        /// WithChannels variant also sets shape channel bits.
        /// </summary>
        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 NvFlexMakePhase(Int32 group, Int32 flags);

        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 NvFlexMakePhaseWithChannels(Int32 group, Int32 particleFlags, Int32 shapeChannels);

        /// <summary>
        /// Returns the library handle that NvFlexCreateSolver, NvFlexAllocBuffer, the triangle-mesh
        /// calls and NvFlexShutdown take as lib. errorFunc crosses as a raw pointer, so a delegate
        /// behind it must stay referenced for as long as the library can call it.
        /// </summary>
        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr NvFlexInit(Int32 version, IntPtr errorFunc, IntPtr desc);

        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void NvFlexShutdown(IntPtr lib);

        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 NvFlexGetVersion();

        /// <summary>
        /// Writes default values into the NvFlexSolverDesc that desc points at, so the caller can
        /// change chosen fields before handing the same block to NvFlexCreateSolver.
        /// </summary>
        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void NvFlexSetSolverDescDefaults(IntPtr desc);

        /// <summary>
        /// Returns the solver handle that every Set, Get and Update call below takes as its first
        /// argument; NvFlexGetSolverLibrary maps it back to the lib it was created from.
        /// </summary>
        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr NvFlexCreateSolver(IntPtr lib, IntPtr desc);

        /// <summary>
        /// Once a solver is destroyed, its handle must not be passed to any other call here.
        /// </summary>
        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void NvFlexDestroySolver(IntPtr solver);
        
        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr NvFlexGetSolverLibrary(IntPtr solver);

        /// <summary>
        /// enableTimers crosses as a one-byte boolean because of UnmanagedType.U1; dt is a float,
        /// so a double time step from managed code narrows on the way in.
        /// </summary>
        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void NvFlexUpdateSolver(IntPtr solver, float dt, Int32 substeps, [MarshalAs(UnmanagedType.U1)] bool enableTimers);

        /// <summary>
        /// parameters points at a block laid out as NvFlexParams; reading it with NvFlexGetParams,
        /// changing a field and writing it back with NvFlexSetParams keeps every other field
        /// unchanged.
        /// </summary>
        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void NvFlexSetParams(IntPtr solver, IntPtr parameters);

        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void NvFlexGetParams(IntPtr solver, IntPtr parameters);

        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void NvFlexSetActive(IntPtr solver, IntPtr indices, IntPtr desc);
        
        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void NvFlexGetActive(IntPtr solver, IntPtr indices, IntPtr desc);
        
        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void NvFlexSetActiveCount(IntPtr solver, Int32 n);

        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 NvFlexGetActiveCount(IntPtr solver);

        /// <summary>
        /// p points at a buffer from NvFlexAllocBuffer and desc at an NvFlexCopyDesc that chooses
        /// which range of elements is transferred.
        /// </summary>
        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void NvFlexSetParticles(IntPtr solver, IntPtr p, IntPtr desc);
        
        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void NvFlexGetParticles(IntPtr solver, IntPtr p, IntPtr desc);
     
        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void NvFlexSetRestParticles(IntPtr solver, IntPtr p, IntPtr desc);
        
        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void NvFlexGetRestParticles(IntPtr solver, IntPtr p, IntPtr desc);

        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void NvFlexSetVelocities(IntPtr solver, IntPtr v, IntPtr desc);
        
        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void NvFlexGetVelocities(IntPtr solver, IntPtr v, IntPtr desc);
      
        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void NvFlexSetPhases(IntPtr solver, IntPtr phases, IntPtr desc);
        
        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void NvFlexGetPhases(IntPtr solver, IntPtr phases, IntPtr desc);

        /// <summary>
        /// Returns an Int32 mesh id rather than a pointer; that id is stored in
        /// NvFlexTriangleMeshGeometry.mesh and passed back with lib to the update, bounds and
        /// destroy calls.
        /// </summary>
        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 NvFlexCreateTriangleMesh(IntPtr lib);
       
        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void NvFlexDestroyTriangleMesh(IntPtr lib, Int32 mesh);
      
        /// <summary>
        /// numTriangles counts triangles, so indices holds three entries per triangle; for example,
        /// 12 triangles need 36 indices.
        /// </summary>
        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void NvFlexUpdateTriangleMesh(IntPtr lib, Int32 mesh, IntPtr vertices, IntPtr indices, Int32 numVertices, Int32 numTriangles, IntPtr lower, IntPtr upper);
        
        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void NvFlexGetTriangleMeshBounds(IntPtr lib, Int32 mesh, ref float lower, ref Single upper);

        /// <summary>
        /// EntryPoint maps this managed name onto the native export NvFlexSetShapes. geometry
        /// points at an array of NvFlexCollisionGeometry, and the position, rotation and flag
        /// arrays each hold numShapes entries.
        /// </summary>
        [DllImport("NvFlexReleaseD3D_x64.dll", EntryPoint = "NvFlexSetShapes", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void NvFlexSetShapesTrig(IntPtr solver, IntPtr geometry, IntPtr shapePositions, IntPtr shapeRotations, IntPtr shapePrevPositions, IntPtr shapePrevRotations,
           IntPtr shapeFlags, Int32 numShapes);
       
        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void NvFlexGetContacts(IntPtr solver, IntPtr planes, IntPtr velocities, IntPtr indices, IntPtr counts);

        /// <summary>
        /// The buffer holds elementCount times elementByteStride bytes, so a count of 1000 with a
        /// stride of 16 requests 16000 bytes; type chooses host or device memory, and
        /// NvFlexFreeBuffer releases the result.
        /// </summary>
        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr NvFlexAllocBuffer(IntPtr lib, Int32 elementCount, Int32 elementByteStride, NvFlexBufferType type);

        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void NvFlexFreeBuffer(IntPtr buf);
       
        /// <summary>
        /// flags takes an NvFlexMapFlags value cast to Int32, and the returned pointer addresses
        /// the buffer's contents only until the matching NvFlexUnmap.
        /// </summary>
        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr NvFlexMap(IntPtr buffer, Int32 flags);
       
        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void NvFlexUnmap(IntPtr buffer);
        
        /// <summary>
        /// device and context are written through ref, so the caller passes variables that receive
        /// the two handles.
        /// </summary>
        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void NvFlexGetDeviceAndContext(IntPtr lib, ref IntPtr device, ref IntPtr context);

        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void NvFlexFlush(IntPtr lib);

        /// <summary>
        /// The values 1, 2 and 4 are single bits that can be combined; eNvFlexLogAll is -1, which
        /// sets every bit of the Int32, while eNvFlexLogError is 0 and carries no bit.
        /// </summary>
        internal enum NvFlexErrorSeverity
        {
            eNvFlexLogError = 0,
            eNvFlexLogInfo = 1,
            eNvFlexLogWarning = 2,
            eNvFlexLogDebug = 4,
            eNvFlexLogAll = -1,
        }

        internal enum NvFlexComputeType
        {
            eNvFlexCUDA = 0,        //!< Choose CUDA for the solver implementation
            eNvFlexD3D11 = 1,           //!< Choose D3D11 compute implementation
            eNvFlexD3D12 = 2,           //!< Choose D3D12 compute implementation
        };

        internal enum NvFlexMapFlags
        {
            eNvFlexMapWait = 0,     //!< The default flag, will wait until any previous Unmap operations are complete before returning.
            eNvFlexMapDoNotWait = 1,     //!< If previous Unmap operations are not complete then results may be incomplete or undefined.
            eNvFlexMapDiscard = 2,     //!< Indicates previous Unmap operations may be discarded
        };

        internal enum NvFlexRelaxationMode
        {
            eNvFlexRelaxationGlobal = 0,
            eNvFlexRelaxationLocal = 1,
        };

        /// <summary>
        /// Describes the bit layout of one Int32 phase value: the low 20 bits hold the group, bits
        /// 20 to 23 the particle flags and bits 24 to 30 the shape channels. For example, group 5
        /// with self-collision and fluid is 5 | 0x100000 | 0x400000 = 0x500005, which the group
        /// mask reduces back to 5.
        /// </summary>
        [Flags]
        internal enum NvFlexPhase
        {
            eNvFlexPhaseGroupMask = 0xfffff,
            eNvFlexPhaseFlagsMask = 0xf00000,
            eNvFlexPhaseShapeChannelMask = 0x7f000000,
            eNvFlexPhaseSelfCollide = 1 << 20,
            eNvFlexPhaseSelfCollideFilter = 1 << 21,
            eNvFlexPhaseFluid = 1 << 22,
            eNvFlexPhaseUnused = 1 << 23,

            /// <summary>
            /// Each channel bit lies inside eNvFlexPhaseShapeChannelMask; channel 6 at 1 &lt;&lt;
            /// 30 leaves bit 31 clear, so a phase value stays positive as an Int32.
            /// </summary>
            eNvFlexPhaseShapeChannel0 = 1 << 24,
            eNvFlexPhaseShapeChannel1 = 1 << 25,
            eNvFlexPhaseShapeChannel2 = 1 << 26,
            eNvFlexPhaseShapeChannel3 = 1 << 27,
            eNvFlexPhaseShapeChannel4 = 1 << 28,
            eNvFlexPhaseShapeChannel5 = 1 << 29,
            eNvFlexPhaseShapeChannel6 = 1 << 30,
        };

        internal enum NvFlexSolverCallbackStage
        {
            eNvFlexStageIterationStart = 0,     //!< Called at the start of every iteration, before constraint solving
            eNvFlexStageIterationEnd = 1,       //!< Called at the end of every iteration
            eNvFlexStageSubstepBegin = 2,       //!< Called at the beginning of every substep
            eNvFlexStageSubstepEnd = 3,         //!< Called at the end of every substep 
            eNvFlexStageUpdateEnd = 4,          //!< Called at the end of each NvFlexUpdateSolver call after all work has completed

            /// <summary>
            /// Takes the value 5 by counting on from eNvFlexStageUpdateEnd, which equals the number
            /// of stages above it.
            /// </summary>
            eNvFlexStageCount
        };

        /// <summary>
        /// Every value fits in the three bits of eNvFlexShapeFlagTypeMask, whose largest value is
        /// 7.
        /// </summary>
        internal enum NvFlexCollisionShapeType
        {
            eNvFlexShapeSphere = 0,
            eNvFlexShapeCapsule = 1,
            eNvFlexShapeBox = 2,
            eNvFlexShapeConvexMesh = 3,
            eNvFlexShapeTriangleMesh = 4,
            eNvFlexShapeSDF = 5,
        };

        internal enum NvFlexFeatureMode
        {
            eNvFlexFeatureModeDefault = 0x0,            //!< Default mode, used for SDF collision, normal maps, self-collision etc.
            eNvFlexFeatureModeSimpleSolids = 0x1,       //!< Disable unused particle and shape hash grids, used extended constraints    
            eNvFlexFeatureModeSimpleFluids = 0x2        //!< Use simplified fluid density constraint for better behavior at free-surface        
        };

        /// <summary>
        /// With no explicit values, host is 0 and device is 1.
        /// </summary>
        internal enum NvFlexBufferType
        {
            eNvFlexBufferHost,
            eNvFlexBufferDevice
        };

        /// <summary>
        /// A shape flag word keeps the shape type in its low three bits, with the dynamic and
        /// trigger bits above it; a dynamic triangle mesh composes to 4 | 0x8 = 12.
        /// </summary>
        internal enum NvFlexCollisionShapeFlags
        {
            eNvFlexShapeFlagTypeMask = 0x7,
            eNvFlexShapeFlagDynamic = 0x8,
            eNvFlexShapeFlagTrigger = 0x10,
        };

        /// <summary>
        /// Builds the Int32 flag word laid out by NvFlexCollisionShapeFlags from a shape type, such
        /// as an NvFlexCollisionShapeType value cast to Int32, plus the dynamic bit.
        /// </summary>
        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 NvFlexMakeShapeFlags(Int32 type, bool dynamic);

        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Int32 NvFlexMakeShapeFlagsWithChannels(Int32 type, bool dynamic, Int32 shapeChannels);

        /// <summary>
        /// Each array crosses as a buffer pointer, and numRigids and numIndices give how many
        /// rigids and how many particle indices the native call reads.
        /// </summary>
        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]  
        internal static extern void NvFlexSetRigids(IntPtr solver, IntPtr offsets, IntPtr indices, IntPtr restPositions, IntPtr restNormals, IntPtr stiffness, IntPtr thresholds, IntPtr creeps, IntPtr rotations, IntPtr translations, Int32 numRigids, Int32 numIndices);
        [DllImport("NvFlexReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]   
        internal static extern void NvFlexGetRigids(IntPtr solver, IntPtr offsets, IntPtr indices, IntPtr restPositions, IntPtr restNormals, IntPtr stiffness, IntPtr thresholds, IntPtr creeps, IntPtr rotations, IntPtr translations);


        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error give the failure cause after a call that
        /// returns IntPtr.Zero; on success the result is the window that held focus before.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        internal static extern IntPtr SetFocus(IntPtr hWnd);




        //---------------------------------Shapes
        public struct NvFlexSphereGeometry
        {
            public float radius;
        };
        public struct NvFlexCapsuleGeometry
        {
            public float radius;
            public float halfHeight;
        };
        public struct NvFlexBoxGeometry
        {
            /// <summary>
            /// Size = 3 * 4 pads this struct to 12 bytes, room for three floats, while only the
            /// first is named FixedElementField; the other two can be reached only through that
            /// field's address.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Size = 3 * 4)]
            [System.Runtime.CompilerServices.UnsafeValueType]
            public struct Float3
            {
                public float FixedElementField;
            }


            /// <summary>
            /// halfExtents takes 12 bytes, so the box geometry is three floats wide.
            /// </summary>
            public Float3 halfExtents;
        };
        public struct NvFlexConvexMeshGeometry
        {
            [StructLayout(LayoutKind.Sequential, Size = 3 * 4)]
            [System.Runtime.CompilerServices.UnsafeValueType]
            public struct Float3
            {
                public float FixedElementField;
            }


            public Float3 scale;
            /// <summary>
            /// The 12-byte scale followed by the 4-byte mesh id makes this geometry 16 bytes.
            /// </summary>
            public Int32 mesh;
        };
        /// <summary>
        /// Size = 16 fixes the layout at the 12-byte scale plus the 4-byte mesh id returned by
        /// NvFlexCreateTriangleMesh.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 16)]
        public struct NvFlexTriangleMeshGeometry
        {
            [StructLayout(LayoutKind.Sequential, Size = 3 * 4)]
            [System.Runtime.CompilerServices.UnsafeValueType]
            public struct Float3
            {
                public float FixedElementField;
            }


            public Float3 scale;
            public Int32 mesh;
        };
        public struct NvFlexSDFGeometry
        {
            public float scale;
            public Int32 field;
        };
        /// <summary>
        /// Every member starts at offset 0, so the struct is a union sized by its largest members:
        /// the convex and triangle-mesh forms take 12 + 4 = 16 bytes, against 4 for a sphere and 8
        /// for a capsule or SDF. Writing one member overwrites the others, so only the member
        /// matching the shape's type in its flag word holds meaningful data.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1, Size = 16)]
        public struct NvFlexCollisionGeometry
        {
            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.Struct)]
            public NvFlexSphereGeometry sphereGeom;
            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.Struct)]
            public NvFlexCapsuleGeometry capsuleGeom;
            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.Struct)]
            public NvFlexBoxGeometry boxGeom;
            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.Struct)]
            public NvFlexConvexMeshGeometry convexGeom;
            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.Struct)]
            public NvFlexTriangleMeshGeometry triMesh;
            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.Struct)]
            public NvFlexSDFGeometry sdfGeom;
        };

        //----------------------------
        [StructLayout(LayoutKind.Sequential, Size = 308)]
        public struct NvFlexParams
        {
            /// <summary>
            /// gravity and wind each use this 12-byte block as three floats.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Size = 3 * 4)]
            [System.Runtime.CompilerServices.UnsafeValueType]
            public struct Float3
            {
                public float FixedElementField;
            }


            /// <summary>
            /// PlaneBlock reserves 32 floats, 128 bytes, inline in the parameter block.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Size = 32 * 4)]
            [System.Runtime.CompilerServices.UnsafeValueType]
            public struct PlaneBlock
            {
                public float FixedElementField;
            }


            /// <summary>
            /// The declared Size of 308 is the sum of these fields: 4 for numIterations, 12 for
            /// gravity, 56 for the fourteen floats from radius to damping, 12 for wind, 64 for the
            /// sixteen floats from drag to diffuseDrag, 20 for diffuseBallistic through
            /// shapeCollisionMargin, 128 for planes and 12 for the last three. Adding, removing or
            /// reordering a field shifts every offset after it.
            /// </summary>
            public Int32 numIterations;
            public Float3 gravity;
            public float radius;
            public float solidRestDistance;
            public float fluidRestDistance;
            public float dynamicFriction;
            public float staticFriction;
            public float particleFriction;
            public float restitution;
            public float adhesion;
            public float sleepThreshold;
            public float maxSpeed;
            public float maxAcceleration;
            public float shockPropagation;
            public float dissipation;
            public float damping;
            public Float3 wind;
            public float drag;
            public float lift;
            public float cohesion;
            public float surfaceTension;
            public float viscosity;
            public float vorticityConfinement;
            public float anisotropyScale;
            public float anisotropyMin;
            public float anisotropyMax;
            public float smoothing;
            public float solidPressure;
            public float freeSurfaceDrag;
            public float buoyancy;
            public float diffuseThreshold;
            public float diffuseBuoyancy;
            public float diffuseDrag;
            public Int32 diffuseBallistic;
            public float diffuseLifetime;
            public float collisionDistance;
            public float particleCollisionMargin;
            public float shapeCollisionMargin;
            public PlaneBlock planes;
            /// <summary>
            /// Sits directly after the plane block, at byte offset 296.
            /// </summary>
            public Int32 numPlanes;
            public Int32 relaxationMode;
            public float relaxationFactor;
        };
        /// <summary>
        /// Holds 24 floats, 96 bytes, in declaration order, which is the default layout for a C#
        /// struct.
        /// </summary>
        public struct NvFlexTimers
        {
            float predict;
            float createCellIndices;
            float sortCellIndices;
            float createGrid;
            float reorder;
            float collideParticles;
            float collideShapes;
            float collideTriangles;
            float collideFields;
            float calculateDensity;
            float solveDensities;
            float solveVelocities;
            float solveShapes;
            float solveSprings;
            float solveContacts;
            float solveInflatables;
            float applyDeltas;
            float calculateAnisotropy;
            float updateDiffuse;
            float updateTriangles;
            float updateNormals;
            float finalize;
            float updateBounds;
            float total;
        };
        public struct NvFlexSolverDesc
        {
            /// <summary>
            /// The enum crosses as a 4-byte integer, so the descriptor is five Int32-sized fields
            /// in a row.
            /// </summary>
            public NvFlexFeatureMode featureMode;
            public Int32 maxParticles;
            public Int32 maxDiffuseParticles;
            public Int32 maxNeighborsPerParticle;
            public Int32 maxContactsPerParticle;
        };
        public struct NvFlexInitDesc
        {
            public Int32 deviceIndex;
            public bool enableExtensions;
            public IntPtr renderDevice;

            public IntPtr renderContext;

            public IntPtr computeContext;

            public bool runOnRenderContext;

            /// <summary>
            /// Chooses CUDA, D3D11 or D3D12 compute through the NvFlexComputeType values.
            /// </summary>
            public NvFlexComputeType computeType;

        };

        /// <summary>
        /// Copies elementCount elements starting at srcOffset into slots starting at dstOffset;
        /// srcOffset 0, dstOffset 100 and elementCount 50 place the first 50 elements at slots 100
        /// to 149.
        /// </summary>
        public struct NvFlexCopyDesc
        {
            public Int32 srcOffset;
            public Int32 dstOffset;
            public Int32 elementCount;
        };
        //----------------------------------------------------
        public struct NvFlexExtAsset
        {
            /// <summary>
            /// Pointer fields address native arrays owned by the asset, and the Int32 counts beside
            /// them give their element counts; the memory is released by NvFlexExtDestroyAsset, not
            /// by the managed side.
            /// </summary>
            public IntPtr particles;
            public Int32 numParticles;
            public Int32 maxParticles;
            public IntPtr normals;
            public IntPtr springIndices;
            public IntPtr springCoefficients;
            public IntPtr springRestLengths;
            public Int32 numSprings;
            public IntPtr shapeIndices;
            public Int32 numShapeIndices;
            public IntPtr shapeOffsets;
            public IntPtr shapeCoefficients;
            public IntPtr shapeCenters;
            public Int32 numShapes;
            public IntPtr triangleIndices;
            public Int32 numTriangles;
            public bool inflatable;
            public float inflatableVolume;
            public float inflatablePressure;
            public float inflatableStiffness;
        };
        /// <summary>
        /// Builds a rigid asset from a triangle mesh and returns its native pointer, which must
        /// later go to NvFlexExtDestroyAsset. numTriangleIndices counts indices, not triangles, so
        /// a mesh of 12 triangles passes 36.
        /// </summary>
        [DllImport("NvFlexExtReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr NvFlexExtCreateRigidFromMesh(IntPtr vertices, Int32 numVertices, IntPtr indices, Int32 numTriangleIndices, float radius,
            float expand);

        [DllImport("NvFlexExtReleaseD3D_x64.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void NvFlexExtDestroyAsset(IntPtr asset);

    }
}
