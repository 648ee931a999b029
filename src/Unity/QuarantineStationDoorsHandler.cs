/*
 * Opens and closes the quarantine station's door animations as pawns come near. An outside
 * per-frame call to Update drives it, after Init has subscribed to the station-spawn event. When
 * that event fires, GetQuarantineStation records the tagged structure and picks the front door
 * and, if there is one, the back door from the child Door components. Each Update counts down the
 * close timers, queries nearby defenders, and decides by pawn kind which door a close pawn may
 * open, restarting that door's one-second timer.
 */
using System.Collections.Generic;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.UI;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using Obbenor.Game.World;
using UnityEngine;


namespace Obbenor.Game.Unity
{
    /// <summary>
    /// This Class is to take over the UX of opening door for certain entity type
    /// </summary>
    public class QuarantineStationDoorsHandler
	{
		private const string AnimatorParameterName = "Open";
		/// <summary>
		/// This is a squared distance, compared against sqrMagnitude values, so a pawn must be
		/// within 1.5 units of a door (1.5 × 1.5 = 2.25).
		/// </summary>
		private const float SqrCloseFloat = 2.25f;
		private const float TimerCloseDoor = 1.0f;
		private const float BoundSize = 8.0f;
		
        private List<WorldObject> objectsAround = new List<WorldObject>(20);
		private Structure quarantineStation;
		private PhysicalObject quarantineStationPhysicalObject;
		private GameObject FrontDoor;
		private GameObject BackDoor;
		private Animator frontDoorAnimator;
		private Animator backDoorAnimator;
		/// <summary>
		/// Seconds left before each door closes; a value at or below zero means no close is
		/// pending.
		/// </summary>
		private float CurrentTimerFront = 0f;
		private float CurrentTimerBack = 0f;

		// get all instances we need, so could avoid single context declaration
		private static Context context { get { return MainContext.Instance; } }
		private WorldEngine worldEngine { get { return context.GetInstance<WorldEngine>(); } }
        private SimulationManager simulationManager { get { return context.GetInstance<SimulationManager>(); } }
		private UserRefugeeManager userRefugeeManager { get { return context.GetInstance<UserRefugeeManager>(); } }
		private AssignmentManager assignementManager { get { return context.GetInstance<AssignmentManager>(); } }
        private UserDataModel userData { get { return context.GetInstance<UserDataManager>().GetLocalUserData(); } }
        private HomeSiteManager homeSiteManager { get { return context.GetInstance<HomeSiteManager>(); } }
		private ILoggerHandler logger { get { return context.GetInstance<ILoggerHandler>(); } }


        // setup the event, quarantine station physical object spawn request to start assigning
		public void Init ()
		{
            simulationManager.OnQuarantineStationSpawn += GetQuarantineStation;
        }
		
		public void Update ()
		{
			if(quarantineStation == null)
			{
				return;
			}
        
            // While the station itself is being dragged the whole update is skipped, so the close
            // timers pause and open doors stay open.
            if(homeSiteManager.IsDraggingBuilding() && homeSiteManager.SelectedStructure != null && homeSiteManager.SelectedStructure.HasTag(StructureTag.QuarantineStation))
            {
                return;
            }
            
            // Each open restarts its timer at TimerCloseDoor, so a door stays open while nearby
            // pawns keep refreshing it. It closes on the frame its timer crosses zero.
            if(CurrentTimerBack > 0) 
			{
				CurrentTimerBack = CurrentTimerBack - Time.deltaTime;
				if(CurrentTimerBack <= 0f && backDoorAnimator != null)
				{
					backDoorAnimator.SetBool(AnimatorParameterName, false);
				}
			}

            if (CurrentTimerFront > 0)
            {
                CurrentTimerFront = CurrentTimerFront - Time.deltaTime;
                if(CurrentTimerFront <= 0f && frontDoorAnimator != null)
                {
                    frontDoorAnimator.SetBool(AnimatorParameterName, false);
                }
            }

            // This needs the front door. A station with only one door has no back door, so only
            // its front door opens.
            if (FrontDoor == null)
			{
				return;
			}
			
			// A box of size 8 by 8 built from the station's position selects the candidate objects
			// from the defender quadtree.
			var bound = new Bounds2(quarantineStation.Position, new Vec2(BoundSize, BoundSize));
			worldEngine.World.DefenderQuadTree.Query(bound, objectsAround);

			for (var i = 0; i < objectsAround.Count; i++)
			{
				if (objectsAround[i].IsPawn())
				{
					var pawn = (Pawn) objectsAround[i];
					var HasDoorPass = false;

					// A pawn whose name equals any ZombieType in the user's ZombiesOnSite list
					// passes without opening any door.
					for (int item = 0; item < userData.ZombiesOnSite.Count; item++)
                    {
						if (pawn.Name == userData.ZombiesOnSite[item].ZombieType)
                        {
							HasDoorPass = true;
							break;
						}
					}
					if (HasDoorPass)
					{
						continue;
					}

					var pawnPos = pawn.Position.Vector3();
					var frontDoorDistance = (FrontDoor.transform.position - pawnPos).sqrMagnitude;
                    var nextFrontDoorDistance = (FrontDoor.transform.position - FrontDoor.transform.right - pawnPos).sqrMagnitude; // the next door is right of FrontDoor
					// With no back door this distance is float.MaxValue, which never passes the
					// 2.25 check.
					var backDoorDistance = BackDoor != null ? (BackDoor.transform.position - pawnPos).sqrMagnitude : float.MaxValue;

                    // game could not open back door mesh animation result of lacking mesh data
                    if (userRefugeeManager.IsQuarantineRefugee(userData, pawn.Id))
					{
                        // The tested point lies one unit along the front door's negative local X
                        // axis, since transform.right has length one. A quarantine refugee opens
                        // the front door only when strictly closer than 1.5 units to that point.
                        if (nextFrontDoorDistance < SqrCloseFloat)
                        {
                            frontDoorAnimator.SetBool(AnimatorParameterName, true);
                            CurrentTimerFront = TimerCloseDoor;
                        }
                    }
					else if(userRefugeeManager.IsHomesiteRefugee(userData, pawn.Id) && backDoorAnimator != null) {
						// only opens back door if this pawn is residing this quarantine station
						var asnmDetail = assignementManager.GetPersonsCurrentAssignment(userData, pawn.Id);
						// The back door opens only for a pawn that occupies no object and has
						// either no current assignment or one whose AssignmentEntity differs from
						// the station's Name.
						if(pawn.OccupyingObject == null && (asnmDetail == null || (asnmDetail != null && asnmDetail.AssignmentEntity != quarantineStation.Name))) {
							if(backDoorDistance <= SqrCloseFloat) {
								backDoorAnimator.SetBool(AnimatorParameterName, true);
								CurrentTimerBack = TimerCloseDoor;
							}
						}
					} else {
                        // Every other pawn may open either door by plain distance. This includes a
                        // home-site refugee at a station with no back door animator, because the
                        // branch above requires one.
                        if (backDoorAnimator != null)
                        {
                            if (backDoorDistance <= SqrCloseFloat)
                            {
                                backDoorAnimator.SetBool(AnimatorParameterName, true);
                                CurrentTimerBack = TimerCloseDoor;
                            }
                        }
                        if (frontDoorAnimator != null)
                        {
                            if (frontDoorDistance <= SqrCloseFloat)
                            {
                                frontDoorAnimator.SetBool(AnimatorParameterName, true);
                                CurrentTimerFront = TimerCloseDoor;
                            }
                        }
                    }
				}
			}

			// The reused list is emptied so the next frame's query starts from nothing; the early
			// returns above come before the query and leave it empty.
			objectsAround.Clear();
		}

		// get the structure of quarantin station, front door and back door.
        private void GetQuarantineStation(PhysicalObject quarantineStationPhysicalObject)
        {
            // If several structures carry the QuarantineStation tag, the last one enumerated is
            // kept.
            foreach (var structure in worldEngine.World.GetAllStructures())
            {
                if (structure.HasTag(StructureTag.QuarantineStation))
                {
                    this.quarantineStation = structure;
                }
            }

            var quarantineStationDoors = quarantineStationPhysicalObject.GetComponentsInChildren<Door>();

			if (quarantineStationDoors == null) { logger.LogError("There is no door object having a door script"); }

            // Only connected to one car
			if(quarantineStationDoors.Length == 1)
			{
				FrontDoor = quarantineStationDoors[0].gameObject;
				frontDoorAnimator = FrontDoor.transform.parent.GetComponent<Animator>();
			}
            // Multiple
			else {
                // Only the first two doors are used; if neither reports IsFront, the second
                // becomes the front door and the first the back door.
                FrontDoor = quarantineStationDoors[0].IsFront ? quarantineStationDoors[0].gameObject : quarantineStationDoors[1].gameObject;
				frontDoorAnimator = FrontDoor.transform.parent.GetComponent<Animator>();
				BackDoor = quarantineStationDoors[0].IsFront ? quarantineStationDoors[1].gameObject : quarantineStationDoors[0].gameObject;
				backDoorAnimator = BackDoor.transform.parent.GetComponent<Animator>();
			}
		}
	}
}
