/*
 * Exposes transform slots for a refugee pack's model and effects, plus the renderer for its
 * category badge.
 */
using UnityEngine;

namespace Obbenor.Game.Util
{
    public class RefugeePackModelSlot : MonoBehaviour
    {
        public Transform ModelSlot;
        public Transform VfxSlot;
        public SpriteRenderer CategoryBadge;
    }
}
