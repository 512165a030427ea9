/*
 * Compares gamepad Buttons values with plain equality and hashes them with the enum's own hash.
 * Default creates one shared instance on its first read.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;

public class ButtonsEqualityComparer : IEqualityComparer<Buttons>
{
    private static ButtonsEqualityComparer defaultInstance;

    public static ButtonsEqualityComparer Default
    {
        get
        {
            if (defaultInstance == null)
            {
                defaultInstance = new ButtonsEqualityComparer();
            }
            return defaultInstance;
        }
    }

    public bool Equals(Buttons x, Buttons y)
    {
        return x == y;
    }

    public int GetHashCode(Buttons obj)
    {
        return obj.GetHashCode();
    }
}
