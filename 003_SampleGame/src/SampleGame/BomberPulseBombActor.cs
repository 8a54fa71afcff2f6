/*
 * A pulse bomb actor variant whose push check always answers false, so it never pushes another
 * actor; both constructors just pass through to the base.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

using Eng = VallaDor.Core;
using VallaDor;
using VallaDor.Objects;

namespace SampleGame
{
    public class BomberPulseBombActor : PulseBombActor
    {
        public BomberPulseBombActor()
            : base()
        {

        }

        public BomberPulseBombActor(int id)
            : base(id)
        {

        }

        public override bool CanPushActor(Actor actorToPush)
        {
            return false;
        }
    }
}
