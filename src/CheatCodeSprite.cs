/*
 * On Awake, replaces the sprite of the object's SpriteRenderer with the serialized pcXboxSprite.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class CheatCodeSprite : MonoBehaviour
{
    [SerializeField]
    private Sprite pcXboxSprite;

    private void Awake()
    {
        var sr = GetComponent<SpriteRenderer>();
        sr.sprite = pcXboxSprite;
    }
}
