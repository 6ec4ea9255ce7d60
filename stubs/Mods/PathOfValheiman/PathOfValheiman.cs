// Stand-in for the passive-tree mod (Path of Valheiman) read by reflection, written for this
// project, not the real mod: its Endurance, a health floor with a threshold that is active or
// not. Only the assembly is needed (ValHUD finds the type by its assembly-qualified name), so
// there is no plug-in class.
namespace PassiveTree
{
    public static class Endurance
    {
        public sealed class State
        {
            public float Floor;
            public bool On;
        }

        public static State S { get; } = new State();

        public static float Threshold(this State s) => s.Floor;

        public static bool Active(Player player, State s) => player != null && s.On;

        // For the host.
        public static void Set(float threshold, bool active)
        {
            S.Floor = threshold;
            S.On = active;
        }
    }
}
