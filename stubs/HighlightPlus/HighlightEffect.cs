// Stand-in for HighlightPlus.HighlightEffect (Highlight Plus asset): the outline/glow switch on a character.
// Only the state is kept; there is no rendering.
using UnityEngine;

namespace HighlightPlus
{
    public class HighlightEffect : MonoBehaviour
    {
        public bool highlighted;

        // Re-reads the renderer's material values into the effect; with nothing drawn there is nothing to refresh.
        public void UpdateMaterialProperties()
        {
        }
    }
}
