/*
 * Content reader that rebuilds a material from serialized data. It reads a type name and creates
 * that type by reflection, ignoring existingInstance. It then reads a property count and applies
 * that many serialized properties to the new object.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace VallaDor.Materials
{
    public class BaseMaterialReader : ContentTypeReader<BaseMaterial>
    {
        protected override BaseMaterial Read(ContentReader input, BaseMaterial existingInstance)
        {
            String materialClass = input.ReadString();
            Type t = Type.GetType(materialClass);
            BaseMaterial mtl = (BaseMaterial)Activator.CreateInstance(t);
            int numProperties = input.ReadInt32();
            for (int m = 0; m < numProperties; m++)
            {
                Core.Serialization.ReadObjectProperty(input, mtl);
            }

            return mtl;
        }
    }
}
