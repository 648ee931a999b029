namespace Obbenor.Game.Data 
{
	using Obbenor.Game.Assets;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Pawn stats and view settings; a value of -1 marks a view value as unset.
    /// </summary>
    public class PawnData : WorldObjectData
    {
        public float WalkSpeed = 1;
        public float RunSpeed = 5;
        public float FieldOfViewDegrees = 360;         //Field of view of the pawn measured from 0 (straight ahead), to 360 (circular view).
		// current max value is 360.
		public float FieldOfViewDegreesStructure = -1;	// for structures
		// how far can this unit see / how far do they attack? Measured in pixels.
		public float ViewRangePawn = -1;
        public float ViewRangeStructure = -1;

		//This should only be used for pawns, as buildings have a more accurate range settings.
		[HideInInspector]
		public float ViewRange;//how far can this unit see / how far do they attack? Measured in pixels.

		public bool ReleasePassengersOnDestruction = true;

		public List<string> Passengers; // the pawns stored inside

		public bool ForAdvertisement = false;   // true if pawn is for advertisement (show only 3D Model)

        /// <summary>
        /// The weapon fired when the unit dies.
        /// </summary>
        public string WeaponTriggeredOnDeath = string.Empty;
		/// <summary>
		/// The weapon fired when the unit lands.
		/// </summary>
		public string WeaponTriggeredOnLand = string.Empty;

		/// <summary>
		/// Max means no sound override, so the default sound plays.
		/// </summary>
		public AudioDataType DeadSound = AudioDataType.Max;    // in case of dead sound is different each Entity	
		public AudioDataType WalkSound = AudioDataType.Max;    // in case of walk sound is different each Entity	

		/// <summary>
		/// Scale multiplier for the pawn.
		/// </summary>
		public float PawnSize = 1f;		// used for scale of the pawn

        [PreventExportCSV]
        public AssetLink HighPolyPrefab;


        public string Skill;

    }
}
