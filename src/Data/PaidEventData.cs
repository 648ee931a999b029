/*
 * Gives a currency amount for a paid event, and FacebookLike is the only event type and the
 * default.
 */
using Obbenor.Game.Core;
using UnityEngine;

namespace Obbenor.Game.Data
{
    public class PaidEventData : StaticDataComponent
    {
        public EventType Type = EventType.FacebookLike;
        public Currency ResourceType;
        public int Amount = 0;

        public enum EventType
        {
            FacebookLike,
        }
    }
}
