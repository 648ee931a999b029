/*
 * Pairs a GameObject with a Vector3 location given at construction; the private setters keep both
 * unchanged from outside the class.
 */
using UnityEngine;

namespace Obbenor.Game.Util {
    public class VisualProjectile
    {
        public VisualProjectile(GameObject projectileObject, Vector3 originalVisualLocation) {
            ProjectileObject = projectileObject;
            OriginalVisualLocation = originalVisualLocation;
        }
        public GameObject ProjectileObject { get; private set; }
        public Vector3 OriginalVisualLocation { get; private set; }
    } 
}
