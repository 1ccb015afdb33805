/*
 * Defines enums for NPC kinds, tutorial steps and the kinds of hint zones.
 */
namespace Game.Gameplay
{
    public enum ENPCType
    {
        Victim,
        Butcher,
    }

    public enum ETutorialType
    {
        Move,
        Look,
        Crouch,
        Hide,
        Pickup,
    }

    public enum EHintZone
    {
        Door,
        Hide,
        Trap,
    }
}
