namespace GaltaVik
{
    /// <summary>
    /// Sixteen input actions, valued zero to fifteen in the order listed.
    /// </summary>
    public enum InputType
    {
        Attack, Jump, Dash, Spell, Item, EquipNextSpell, EquipPrevSpell, ToggleMap, Confirm, Back, Down, Up, Left, Right, StatMenu, UseMenu
    }
}
