/*
 * Holds two shared string keys, each equal to its own field name.
 */
namespace GameMachine
{
    static class CueParameters
    { 
        public static string ManualVolume = "ManualVolume";
        public static string Distance = "Distance";

    }
}
