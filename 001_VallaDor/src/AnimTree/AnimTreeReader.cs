/*
 * Deserializes an AnimTree from XNA content by ignoring any existing instance, creating a new tree
 * and letting it read its own data.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace VallaDor.AnimTree
{
    public class AnimTreeReader : ContentTypeReader<AnimTree>
    {
        protected override AnimTree Read(ContentReader input, AnimTree existingInstance)
        {
            AnimTree Tree = new AnimTree();

            Tree.ReadData(input);

            return Tree;
        }
    }
}
