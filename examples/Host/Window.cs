// The host's commands for the settings window: open and close it, click and type in it.
using System;
using BepInEx.Bootstrap;
using UnityEngine;
using SysConsole = System.Console;

static partial class Program
{
    const string WindowGuid = "com.bepis.bepinex.configurationmanager";

    static bool Window(string[] w, string rest)
    {
        switch (w[0])
        {
            // "window open|close": sets the loaded window's DisplayingWindow, then runs a frame.
            case "window":
                if (w.Length < 2 || (w[1] != "open" && w[1] != "close")) throw new ArgumentException("window open or window close");
                if (!Chainloader.PluginInfos.TryGetValue(WindowGuid, out var info) || info.Instance == null)
                    throw new InvalidOperationException("the settings window is not loaded");
                info.Instance.GetType().GetProperty("DisplayingWindow").SetValue(info.Instance, w[1] == "open");
                Host.RunFrame();
                return true;
            // A frame answers the click or the typing, the next one draws what it did.
            case "click":
                GuiLog.Click(rest);
                Host.RunFrame();
                if (!GuiLog.ClickAnswered) SysConsole.WriteLine("nothing took the click on \"" + rest + "\"");
                Host.RunFrame();
                return true;
            case "type":
                GuiLog.Type(rest);
                Host.RunFrame();
                if (!GuiLog.TypeAnswered) SysConsole.WriteLine("no text field took the typing");
                Host.RunFrame();
                return true;
        }
        return false;
    }
}
