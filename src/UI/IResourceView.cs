/*
 * Contract for a resource display that is updated with current and maximum values, a shield layer
 * and an endurance state.
 */
namespace ValHUD.UI;

internal interface IResourceView
{
    void UpdateValue(float current, float max, float dt);
    void UpdateShield(float current, float max, float dt);
    void UpdateEndurance(float threshold, float current, float max, bool? active);
}
