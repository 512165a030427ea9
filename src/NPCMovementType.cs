/*
 * NPC movement modes numbered from one; zero matches none of the members.
 */
namespace GaltaVik
{
    public enum NPCMovementType { Wander = 1, Stand = 2, Dance = 3, Circle = 4, Fleeing = 5 }
}
