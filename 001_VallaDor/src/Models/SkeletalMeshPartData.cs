namespace VallaDor.Models
{
    /// <summary>
    /// Data of one skinned mesh part, as StaticMeshPartData; the skin channels sit in Channels
    /// beside the others, under "BlendIndices" and "BlendWeight".
    /// </summary>
    public class SkeletalMeshPartData : StaticMeshPartData
    {
    }
}
