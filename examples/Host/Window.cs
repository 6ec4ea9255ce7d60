// The host's commands for the settings window.
static partial class Program
{
    static bool Window(string[] w, string rest) => false;
}
