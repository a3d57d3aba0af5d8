// Stand-in for Unity's UI: only the Image colour that the screen fader uses.
namespace UnityEngine.UI;

public class Image : Component { public Color color; }
