namespace VallaDor.Models
{
    /// <summary>
    /// Data of one skinned mesh part, as SkeletalMeshData lists it.
    /// </summary>
    public class SkeletalMeshPartData
    {
    }
}
