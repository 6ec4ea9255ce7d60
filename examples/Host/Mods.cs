// The host's commands for the other mods' state.
static partial class Program
{
    static bool Mods(string[] w, string rest) => false;
}
