/*
 * Static mesh actor type that adds only the two base constructors.
 */
using VallaDor.Objects;

namespace SampleGame
{
    public class VagonObstacleActor : StaticMeshActor
    {
        public VagonObstacleActor() : base() { }

        public VagonObstacleActor(int id) : base(id) { } 
    }
}
