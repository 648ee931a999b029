namespace Obbenor.Game.Data 
{
    using Obbenor.Game.AI;
    using System.Collections.Generic;
    using UnityEngine;

    public class PawnControllerData : StaticDataComponent
	{

		/// <summary>
		/// When this is false, passengers are released at PassengerReleaseInterval instead.
		/// </summary>
		public bool MoveToAttack;                //Should this unit move towards targets who are in their attack area?

		public bool OnlyWanderNearSpawn = true;           //Should the Pawn only wander near where it spawned?
		public float WanderRangeFromSpawn = 5;           //How far from their spawn position should the Pawn wander?
        public float WaitingIntervalForWander = 0;  

        /// <summary>
        /// Only applies when the preferred target is building structures.
        /// </summary>
        public bool PreventWanderNearWall;                //Should the Pawn not wander batter a specified wall? Only applicable if Prioritise is Buildings Structures.
		public bool DefendOnlyWhenAttacked;
		[PreventExportCSV]
		public PawnBehaviour.PreferredTargetType PreferredTarget;

		/// <summary>
		/// The distance at which a melee character or a character with no gun will start panicking and run away.
		/// It will panick when a pawn with a gun is within this range.
		/// </summary>
		public float DefendSelfRange = 4;

		/// <summary>
		/// The interval in which the HQ shoots a pawn if assigned to it (and the pawn cannot shoot itself).
		/// </summary>
		public float HqDefendInterval = 5;

		/// <summary>
		/// How far can this pawn see in m (it will only see targets closer than this distance)
		/// This should only be used for pawns, as buildings have a more accurate range settings.
		/// Pawns will both track down targets inside this distance and Targets with maxTrackDistance will
		/// track down other pawns inside their maxTrackDistance. (See ThreatDataComponent.cs)
		/// </summary>
		public float HqRangeView = 12;

		/// <summary>
		/// How long to wait until the next unit is released from this pawn. Only applies when MoveToAttack is false
		/// </summary>
		public float PassengerReleaseInterval = 0;

        /// <summary>
        /// Should the fence be ignored when looking for a target?
        /// </summary>
		[PreventExportCSV]
		public PawnController.WallBehaviours WallBehaviour;

		/// <summary>
		/// Should Pawn behave in a way that it does not shoot pawn if possible?.
		/// </summary>
		public bool NeverAttackQuarantineStations = false;

		/// <summary>
		/// Flees once a threat comes within FleeMinDistance.
		/// </summary>
		[PreventExportCSV]
		public PawnController.FleeModes FleeMode = PawnController.FleeModes.FleeWhenMinDistanceFromRange;

		public float FleeMinDistance = 5;        // meter
        
		public float HelpFriendsRange = 10;

        
        /// <summary>
        /// Left out of CSV export, so priorities have to be edited in the editor.
        /// </summary>
        [PreventExportCSV]
        public List<PawnBehaviour.Priority> Priorities;
    }
}
