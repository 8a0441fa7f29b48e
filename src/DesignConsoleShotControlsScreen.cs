/// <summary>
/// Edits the shot properties for one shot type at one power index with three sliders: speed, drag
/// and puck tumble. Each slider starts from the current value and writes back through
/// GameplayConfigurationConstants.Instance on every change. The array is indexed first by power
/// index, then by the shot type's integer value. GetShotTitle sets the title and falls back to an
/// invalid-index text for types other than wrist and slap.
/// </summary>
public class DesignConsoleShotControlsScreen : DesignConsoleScreen {

    public DesignConsoleShotControlsScreen( ShotType type, int powerIndex)
        : base(GetShotTitle(type)) {

            ShotProperties properties = GameplayConfigurationConstants.Instance.ShotPropertiesArray[powerIndex][(int)type];

            AddSlider("Puck Speed", 0f, 80f, properties.Speed, (float v) => { GameplayConfigurationConstants.Instance.ShotPropertiesArray[powerIndex][(int)type].Speed = v; });
            AddSlider("Drag", 0f, 2f, properties.Drag, (float v) => { GameplayConfigurationConstants.Instance.ShotPropertiesArray[powerIndex][(int)type].Drag = v; });
            AddSlider("Puck Tumble", 0f, 80f, properties.PuckTumbleSpeed, (float v) => { GameplayConfigurationConstants.Instance.ShotPropertiesArray[powerIndex][(int)type].PuckTumbleSpeed = v; });
            AddText("You should adjust both shot types if you adjust one so that the slapshot remains faster than the wrist shot.");
        }

        static string GetShotTitle( ShotType type ) {

            switch( type ) {
                case ShotType.Wrist:
                    return "Wrist Shot Properties";

                case ShotType.Slap:
                    return "Slap Shot Properties";

                default:
                    return "Invalid index for shot properties";
            }
        }
    }
