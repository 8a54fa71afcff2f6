/*
 * Pairs a PlayerController with its View in one value-type record.
 */
using VallaDor.Core;
using VallaDor.Objects.Controllers;

namespace VallaDor.Objects
{
    public struct LocalPlayer
    {
        public PlayerController PlayerController;
        public View View;
    }
}
