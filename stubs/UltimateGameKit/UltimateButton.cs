// Stand-in for UltimateGameKit (private kit): UltimateButton, a UI button with onClick.
namespace UltimateGameKit.Content
{
    public class UltimateButton : UnityEngine.UI.Button { }
}
