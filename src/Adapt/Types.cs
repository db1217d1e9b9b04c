/*
 * Declares two enums, ModeType and SessionType, each with four named values and no logic.
 */
namespace Adapt {

    public enum ModeType {
        Blackscreen,

        Dialogue,

        Phone,

        Explore,
    }

    public enum SessionType {
        Start,
        End,
        Paused,
        Resumed,
    }

}
