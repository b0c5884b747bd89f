// Stand-in for DamageNumbersPro.DamageNumber (Damage Numbers Pro asset): a popup prefab; Spawn makes a live copy
// at a point showing the number (see text), which destroys itself after lifetime seconds. Nothing is drawn.
using System.Globalization;
using UnityEngine;

namespace DamageNumbersPro
{
    public class DamageNumber : MonoBehaviour
    {
        public float lifetime = 1f;
        public float number;
        public bool enableLeftText;
        public string leftText = "";
        public Color color = Color.white;

        /// <summary>What the popup shows: the left text (when enabled) then the number without decimals.</summary>
        public string text => (enableLeftText ? leftText : "") + number.ToString("0", CultureInfo.InvariantCulture);

        public DamageNumber Spawn(Vector3 newPosition, float newNumber)
        {
            var copy = Instantiate(this, newPosition, Quaternion.identity);
            copy.number = newNumber;
            Destroy(copy.gameObject, lifetime);
            return copy;
        }

        public void SetColor(Color newColor) => color = newColor;
    }
}
