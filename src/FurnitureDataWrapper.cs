/*
 * Component that attaches a FurnitureData instance to a game object.
 */
using UnityEngine;
using Brateza.Melmelio.Model;

public class FurnitureDataWrapper : MonoBehaviour {

    public FurnitureData fData;
}
