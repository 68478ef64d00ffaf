using System;
using System.Collections.Generic;

namespace IxtaRo
{
    /// <summary>
    /// The collision-geometry entries, one for each mesh, with the ids of the objects whose wear
    /// is tracked.
    /// </summary>
    [Serializable]
    public class FlexGeom : List<Geoms>
    {
        private List<string> m_wearGeom = new List<string>();

        public List<string> GetWearGeom => m_wearGeom;

        public void SetWearGeom(List<string> ids)
        {
            m_wearGeom = ids;
        }
    }
}
