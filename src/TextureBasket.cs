/*
 * Component holding a list of Texture references, empty at creation.
 */
using UnityEngine;
using System.Collections.Generic;

public class TextureBasket : MonoBehaviour
{
    public List<Texture> textures = new List<Texture>();
}
