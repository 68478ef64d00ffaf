using System;

namespace IxtaRo
{
    /// <summary>
    /// The rigid meshes kept with a restore point; saved and read back with the document.
    /// </summary>
    [Serializable]
    public class RestoreRigidMesh
    {
    }
}
