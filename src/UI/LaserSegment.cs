using UnityEngine;

namespace Scrpts.UI
{
    /// <summary>
    /// One cut piece of a laser beam: keeps the colour that other beams mix with and shows it.
    /// </summary>
    public class LaserSegment : MonoBehaviour
    {
        public Color segmentColor;

        public void ApplyColor(Color color, Material material)
        {
            segmentColor = color;
            GetComponent<MeshRenderer>().material = new Material(material) { color = color };
        }
    }
}
