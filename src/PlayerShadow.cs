using UnityEngine;

public class PlayerShadow : MonoBehaviour
{
    public GameObject shadow;

    // Start is called before the first frame update
    void Start()
    {
        // Unity's overloaded bool check also catches destroyed objects, not just null references.
        if(!shadow){
            return;
        }
        // Accessing .material instantiates a per-renderer copy, so only this shadow's material
        // changes.
        Material material = shadow.GetComponent<SpriteRenderer>().material;
        Texture texture = GetComponent<SpriteRenderer>().sprite.texture;
        material.SetTexture("_PlayerTex",texture);
    }
}
