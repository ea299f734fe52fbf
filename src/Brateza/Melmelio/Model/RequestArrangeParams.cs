/*
 * Serializable request payload that pairs an empty-house Apartment with a scene ID.
 */
using System;

namespace Brateza.Melmelio.Model
{
    [Serializable]
    public class RequestArrangeParams
    {
        public Apartment EmptyHouse { get; set; }
        public string SceneID { get; set; }
    }
}
