namespace GaltaVik
{
    // Values of the Colorize effect's xBlendMode, numbered as Photoshop 6 lists its layer modes (Normal = 0).
    // Only the modes the game uses are implemented by the shader; Lightness is Photoshop's Lighten.
    public enum BlendModes { Normal = 0, ColorBurn = 8, Lightness = 10 }
}
