/*
 * Chooses which child parts of a character model stay and destroys the rest. SetUpBody stores
 * level, class, race and a selection number in fields; IsCompatible filters the Heads, Bodies and
 * Accessories lists against them. GetVisibleObjects keeps one compatible head, one compatible body
 * and every compatible accessory. GetInvisibleObjects returns every listed item not kept, and
 * SetUpBody destroys those.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Obbenor.Game.Unity
{
    public class BodyRandomizer : MonoBehaviour
    {
        [Serializable]
        public class OptionalPart
        {
            public GameObject Item;
            public int Level;
            public CharacterRace Race;
            public CharacterClass Class;
            public bool Exclude;
        }

        public enum CharacterClass
        {
            Junior = 0,
            Senior = 1,
            Elite = 2,
            Hero = 3,
            Any = 4
        }

        public enum CharacterRace
        {
            Any = 0,
            Black = 1,
            White = 2
        }

        public List<OptionalPart> Heads;
        public List<OptionalPart> Bodies;
        public List<OptionalPart> Accessories;

        private int level = 1;
        private CharacterClass charClass;
        private CharacterRace race;
        private int physicalSelection;

        /// <summary>
        /// Later calls to GetVisibleObjects read the stored fields; with destroyExcess false
        /// nothing is destroyed.
        /// </summary>
        public void SetUpBody(int level, CharacterClass charClass, CharacterRace race, int physicalSelection, bool destroyExcess = true)
        {
            this.level = level;
            this.charClass = charClass;
            this.race = race;
            this.physicalSelection = physicalSelection;

            if (destroyExcess)
            {
                var visibleObjects = GetVisibleObjects();
                var invisibleObjects = GetInvisibleObjects(visibleObjects);
                for (int i = invisibleObjects.Count - 1; i >= 0; i--)
                {
                    Destroy(invisibleObjects[i]);
                }
            }
        }
        
        public void SetRandomRace()
        {
            var rand = new System.Random();
            // Next(2) yields 0 or 1, so race becomes White or Black, never Any.
            race = rand.Next(2) == 0 ? CharacterRace.White : CharacterRace.Black;
        }

        public List<GameObject> GetVisibleObjects()
        {
            var visibleObjects = new List<GameObject>();
            var heads = Heads.FindAll(head => IsCompatible(head));
            var bodies = Bodies.FindAll(body => IsCompatible(body));
            var accessories = Accessories.FindAll(accessory => IsCompatible(accessory));

            // The selection wraps by modulo: physicalSelection 7 with 3 compatible heads picks
            // index 1. If no head or no body is compatible, the modulo by zero throws
            // DivideByZeroException.
            OptionalPart head = heads[physicalSelection % heads.Count];
            OptionalPart body = bodies[physicalSelection % bodies.Count];
            visibleObjects.Add(head.Item);
            visibleObjects.Add(body.Item);
            // Unlike heads and bodies, all compatible accessories are shown at once.
            visibleObjects.AddRange(accessories.ConvertAll(part => part.Item));
            return visibleObjects;
        }

        public List<GameObject> GetInvisibleObjects(List<GameObject> visibleObjects)
        {
            var invisibleObjects = new List<GameObject>();
            invisibleObjects.AddRange(Heads.ConvertAll(part => part.Item));
            invisibleObjects.AddRange(Bodies.ConvertAll(part => part.Item));
            invisibleObjects.AddRange(Accessories.ConvertAll(part => part.Item));
            for (int i = 0; i < visibleObjects.Count; i++)
            {
                // Remove drops only the first match, so the loop repeats until an object listed
                // twice, say as both head and accessory, is fully kept.
                while(invisibleObjects.Contains(visibleObjects[i]))
                {
                    invisibleObjects.Remove(visibleObjects[i]);
                }
            }
            return invisibleObjects;
        }
        
        bool IsCompatible(OptionalPart part)
        {
            return 
                !part.Exclude && 
                (part.Level < 1 || part.Level == level) &&
                (part.Race == CharacterRace.Any || part.Race == race) &&
                (charClass == CharacterClass.Any || part.Class == CharacterClass.Any || part.Class == charClass);
        }
    }
}
