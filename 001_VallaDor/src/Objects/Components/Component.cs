/*
 * Adds nothing to Object; it is the base type that ActorComponent builds on.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Core;

namespace VallaDor.Objects.Components
{
    public class Component : Object
    {
    }
}
