/*
 * Carries the data for one hit: base damage, world position, element, damage type, knockback
 * direction and a damage recovery multiplier. It is a mutable struct, so each copy changes on its
 * own.
 */
using Microsoft.Xna.Framework;
namespace GaltaVik
{
    public struct Attack
    {
        public int BaseDamage
        {
            get;
            set;
        }

        public Vector2 AttackPosition
        {
            get;
            set;
        }

        public Element ElementType
        {
            get;
            set;
        }

        public Vector2 PushDirection
        {
            get;
            set;
        }

        public float DamageRecoveryModifier
        {
            get;
            set;
        }

        public DamageType DamageType
        {
            get;
            set;
        }

        /// <summary>
        /// Chaining to this() zeroes every auto-property's backing field first, so the setters can
        /// be used here. Push starts at zero and the recovery modifier at 1 unless a caller changes
        /// them.
        /// </summary>
        public Attack(int baseDamage, Vector2 attackPosition, Element elementType, DamageType damageType)
            : this()
        {
            BaseDamage = baseDamage;
            AttackPosition = attackPosition;
            ElementType = elementType;

            PushDirection = Vector2.Zero;
            DamageRecoveryModifier = 1f;
            DamageType = damageType;
        }

        /// <summary>
        /// Because Attack is a struct, this updates only the copy it is called on.
        /// </summary>
        public void UpdatePushDirection(Vector2 direction)
        {
            PushDirection = direction;
        }

        public void UpdatePosition(Vector2 position)
        {
            AttackPosition = position;
        }
    }
}
