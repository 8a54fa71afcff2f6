/*
 * A Controller subclass that adds nothing of its own; both constructors only forward to
 * Controller's matching constructors.
 */
using VallaDor.Objects;
using VallaDor.Core;
using VallaDor.Math;
using Microsoft.Xna.Framework;

namespace VallaDor.Objects.Controllers
{
    public class AIController : Controller
    {

        #region Public Methods

        public AIController() : base()
        {
        }

        public AIController(int id) : base(id)
        {
        }

        #endregion

    }
}
