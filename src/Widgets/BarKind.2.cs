using TMPro;
using UnityEngine;
using ValHUD.UI;

namespace ValHUD.Widgets
{
    /// <summary>
    /// The resources a bar can display.
    /// </summary>
    public enum BarKind
    {
        Health,     // the player's life
        Stamina,    // the player's stamina
        Eitr,
        Adrenaline,
    }
}
