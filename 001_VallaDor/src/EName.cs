/*
 * Enumerates names, mostly states such as idle, jumping, opening or exploding, as integers:
 * NAME_NONE is -1, NAME_IDLE is 0 and each later member is one more than the one before.
 */
namespace VallaDor
{
    public enum EName
    {
        /// <summary>
        /// Kept below zero so it never equals any named member.
        /// </summary>
        NAME_NONE = -1,
        NAME_IDLE = 0,
        NAME_MOVINGTOLOCATION,
        NAME_PLAYERWALKING,
        NAME_FREECAMERA,
        NAME_DYING,
        NAME_DOINGROUTE,
        NAME_KO,
        NAME_DEACTIVATED,
        NAME_JUMPING,
        NAME_GRABBED,
        NAME_CLOSED,
        NAME_OPEN,
        NAME_OPENING,
        NAME_CLOSING,
        NAME_FALLING,
        NAME_FALLED,
        NAME_RAISING,
        NAME_RAISED,
        NAME_PRESSED,
        NAME_ON,
        NAME_OFF,
        NAME_DEAD,
        NAME_EXPLODING,
        NAME_PLAYERDRIVING,
        NAME_BOMBING,
        NAME_SHOOTA,
        NAME_SHOOTB
    }
}
