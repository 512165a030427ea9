/*
 * An enemy special attack subtype that adds no behaviour of its own.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GaltaVik
{
    public class EnemyProjectile : EnemySpecialAttack
    {
        public EnemyProjectile(FieldScreen fieldScreen) : base(fieldScreen) { }
    }
}
