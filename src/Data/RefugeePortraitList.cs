/*
 * Static data listing portrait assets. Four lists hold RefugeePortraitData entries, each tagged
 * with a gender and a race. CustomPortrait holds entries that tie a portrait to one RefugeeId.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Obbenor.Game.Assets;

namespace Obbenor.Game.Data
{
    public class RefugeePortraitList : StaticDataComponent
    {
        public List<RefugeePortraitData> JuniorPortrait;
        public List<RefugeePortraitData> SeniorPortrait;
        public List<RefugeePortraitData> ElitePortrait;
        public List<RefugeePortraitData> HeroPortrait;
        public List<RefugeeCustomPortraitData> CustomPortrait;
    }

    [Serializable]
    public class RefugeePortraitData
    {
        public AssetLink PortraitData;
        public GenderEnum Gender;
        public CharacterRace Race;
    }

    [Serializable]
    public class RefugeeCustomPortraitData
    {
        public AssetLink PortraitData;
        public string RefugeeId;
    }
}
