using System;

namespace IxtaRo
{
    /// <summary>
    /// The wear record of a collision geometry; each Geoms entry starts with an empty one.
    /// </summary>
    [Serializable]
    public class WearTrack
    {
    }
}
