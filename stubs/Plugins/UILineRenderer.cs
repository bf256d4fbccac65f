// Stand-in for UnityEngine.UI.Extensions.UILineRenderer: a graphic that holds the points of a line
// and its colour (from Graphic); draws nothing.
namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : Graphic
    {
        public Vector2[] Points;
    }
}
