/*
 * Builds a new StaticMesh from loaded content and fills it through ReadData; any existing instance
 * is ignored.
 */
using Microsoft.Xna.Framework.Content;

namespace VallaDor.Models
{
    public class StaticMeshReader : ContentTypeReader<StaticMesh>
    {
        protected override StaticMesh Read(ContentReader input, StaticMesh existingInstance)
        {
            StaticMesh staticmesh = new StaticMesh();
            staticmesh.ReadData(input);
            return staticmesh;
        }
    }
}
