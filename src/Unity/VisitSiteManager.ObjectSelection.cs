/*
 * Handles taps while visiting a site. Hits are sorted nearest first, home-site zombies are
 * ignored, and the best hit is selected as either a structure or an occupied cargo-truck space. A
 * selection then shows indicators and highlights and focuses the camera. Selection state is shared
 * with the base SiteManager through SelectedGameObject, SelectedStructure and
 * SelectedCargoTruckData, and DeselectStructure clears it. Cargo trucks are read from
 * worldEngine.SiteUserData, the same source that userData returns.
 */
using UnityEngine;
using System.Collections.Generic;
using Obbenor.Game.World;
using Obbenor.Game.UI;
using Obbenor.Game.Data;
using Obbenor.Game.Core;
using Obbenor.Game.Util;

namespace Obbenor.Game.Unity
{
    public partial class VisitSiteManager : SiteManager
    {
        /// <summary>
        /// Makes popups opened from this manager read the world engine's SiteUserData.
        /// </summary>
        protected override Obbenor.Game.Data.UserDataModel userData
        {
            get { return worldEngine.SiteUserData; }
        }
        
        public override void HandleLocationChosen(List<RaycastHit> hits)
        {
            // An empty hit list clears the selection, yet the world objects are still re-read and
            // SingleInputCallback still runs below.
            if (hits.Count == 0)
            {
                DeselectStructure();
            }

            ReadWorldObjects();

            // While SelectionBlocked is set, hits are ignored but the callback still fires.
            bool somethingIsHit = (hits.Count > 0) && (SelectionBlocked == false);

            if (somethingIsHit)
            {
                if (hits.Count > 1)
                {
                    // Sorting nearest first means GetBestHitObject sees hits in distance order; a
                    // single hit needs no sort.
                    hits.Sort((hit1, hit2) => hit1.distance.CompareTo(hit2.distance));
                }

                GameObject hitObject = GetBestHitObject(hits);

                // Returning here also skips SingleInputCallback for zombie taps.
                if (homeSiteZombieManager.IsHomeSiteZombie(hitObject))
                {
                    // clicked on a zombie; ignore it.
                    return;
                }

                SelectStructure(hitObject);
            }

            if (SingleInputCallback != null)
            {
                SingleInputCallback();
            }
        }

        public override void SelectStructure(GameObject hitObject, bool changeHighlight = true, bool forceSelected = false)
        {
            // Nothing changes when camera focus is disabled, or when the tapped object is already
            // selected unless forceSelected is set.
            if (WorldCamera.IsEnableFocusIn() == false || (forceSelected == false && SelectedGameObject != null && hitObject == SelectedGameObject))
            {
                return;
            }

            int selectedCargoTruckSpaceIndex = -1;
            bool isSelectableStructure = false;

            // A cache miss triggers one re-read of world objects before the object is treated as a
            // non-structure.
            if (structureGameObjects.ContainsKey(hitObject) == false)
            {
                ReadWorldObjects();
            }

            if (structureGameObjects.ContainsKey(hitObject))
            {
                // Structures tagged NotSelectable count as neither structure nor truck, which
                // leads to the deselect branch at the end.
                if (structureGameObjects[hitObject].HasTag(StructureTag.NotSelectable) == false)
                {
                    isSelectableStructure = true;
                }
            }
            else
            {
                // The matching space's index i is later used to index CargoTrucks, so spaces and
                // trucks must share order. A space with no CurrentTruckId leaves the index at -1.
                for (int i = 0, n = CargoTruckSpaces.Count; i < n; ++i)
                {
                    if (CargoTruckSpaces[i].gameObject != hitObject)
                    {
                        continue;
                    }

                    if (!string.IsNullOrEmpty(CargoTruckSpaces[i].CurrentTruckId))
                    {
                        selectedCargoTruckSpaceIndex = i;
                        break;
                    }
                }
            }

            if (hitObject != SelectedGameObject)
            {
                // True is passed only when the new hit is neither a selectable structure nor an
                // occupied truck space.
                DeselectStructure(!isSelectableStructure && selectedCargoTruckSpaceIndex == -1);
            }

            if (isSelectableStructure)
            {
                SelectedGameObject = hitObject;
                SelectedStructure = structureGameObjects[hitObject];

                // A tap on any wall segment selects the west or south wall midsection, depending
                // on the segment's position. SelectedGameObject then moves to that midsection's
                // physical object.
                if (SelectedStructure.HasTag(StructureTag.Wall))
                {
                    if (IsAtWestSide(SelectedStructure.Position))
                    {
                        SelectedStructure = WallSectionHelper.GetWestWallMidsection();
                    }
                    else
                    {
                        SelectedStructure = WallSectionHelper.GetSouthWallMidsection();
                    }

                    SelectedGameObject = simManager.GetPhysicalObjectForWorldObject(SelectedStructure).gameObject;
                }

                homeSiteAudioManager.PlaySelectStructureSound(SelectedStructure);
            }
            else if (selectedCargoTruckSpaceIndex >= 0 && selectedCargoTruckSpaceIndex < worldEngine.SiteUserData.CargoTrucks.Count)
            {
                SelectedGameObject = hitObject;
                SelectedCargoTruckData = worldEngine.SiteUserData.CargoTrucks[selectedCargoTruckSpaceIndex];

                homeSiteAudioManager.PlaySoundEffect(AudioDataType.Tap_Building);
            }

            // All range indicators are hidden on each pass; ShowSelectIndicators brings back the
            // ones that apply to a structure.
            MaxRangeIndicator.Hide();
            MinRangeIndicator.Hide();
            LoudSpeakerIndicator.Hide();

            if (SelectedGameObject != null)
            {
                if (SelectedStructure != null)
                {
                    ShowSelectIndicators();

                    if (changeHighlight)
                    {
                        // A non-wall structure lights only its own highlighter, while a wall
                        // lights all of its segments.
                        if( SelectedStructure.HasTag(StructureTag.Wall) == false)
                        {   
                            var buildingHighlighter = simManager.GetPhysicalObjectForWorldObject(SelectedStructure).GetHighlighter();
                            if (buildingHighlighter != null )
                                buildingHighlighter.SetHighlighted(true, true);
                        }
                        else
                        {
                            HighlightAllWallSegments(SelectedStructure, true, true);
                        }
                    }

                    var buildingIndicator = GetBuildingIndicator();

                    if (buildingIndicator != null)
                    {
                        buildingIndicator.PlayOpenAnimation();
                    }
                }
                else if (SelectedCargoTruckData != null)
                {
                    var cargoTruckIndicator = GetCargoTruckIndicator();

                    // Finds the selected truck space and lights the BuildingHighlighter under it,
                    // if it has one.
                    for (int i = 0; i < CargoTruckSpaces.Count; ++i)
                    {
                        if (CargoTruckSpaces[i].gameObject != SelectedGameObject)
                        {
                            continue;
                        }

                        var buildingHighlighter = SelectedGameObject.GetComponentInChildren<BuildingHighlighter>();

                        if (buildingHighlighter != null)
                        {
                            buildingHighlighter.SetHighlighted(true, true);
                        }
                    }

                    if (cargoTruckIndicator != null)
                    {
                        cargoTruckIndicator.Select();
                    }
                }

                // For walls this is the midsection's position, not the tapped segment's.
                FocusInObject(SelectedGameObject.transform.position);
            }
            else
            {
                // Reached when neither a structure nor a truck was selected, so any open popup is
                // closed and the selection cleared.
                CloseBuildingInfoMode();
                DeselectStructure();
            }
        }

        protected override void LeavingSelectObject()
        {
            // Leaving is skipped while camera focus is disabled, which matches the guard in
            // SelectStructure.
            if (WorldCamera.IsEnableFocusIn())
            {                    
                LeaveSelectedObject();               
            }
        }

        protected override void CloseBuildingInfoMode()
        {
            if(buildingInfoPopup.IsOpened())
                buildingInfoPopup.CloseBuildingPopup();
        }

        /// 현재 선택된 Structure의 Indicator를 받아오는 메서드
        public VisitStatusIndicator GetBuildingIndicator()
        {
            // Returns null when nothing is selected or when the selected object has no
            // VisitStatusIndicator component.
            if (SelectedGameObject == null)
            {
                return null;
            }
	
        	VisitStatusIndicator missionIndicator = SelectedGameObject.GetComponent<VisitStatusIndicator>();

            return missionIndicator;
        }
    }
}
