/*
 * Stages the reveal after a refugee pack purchase. On purchase it blocks world input, pauses
 * notifications and switches the music. A coroutine then waits for the bus to reach its idle state
 * and for every refugee's world and physical objects to exist. It clones each visual model into a
 * slot, pops it out darkened, and finally enables the refugee buttons. Clicking a refugee fades it
 * to full color and opens its info, and a background click skips the pop-out or reveals the next
 * refugee. The OK button appears once all are revealed, and OnOkButtonClicked restores the scene
 * and destroys the clones.
 */
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using Obbenor.Game.World;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
    public class RefugeePackUI : UnitySingleton
    {

        #region Properties

        private const string BusAnimatorIdleState = "Idle";
        private const string BusAnimatorClickTrigger = "Click";

        /// <summary>
        /// Used as the grey level of unrevealed models and as the start of the reveal fade. It is
        /// also the second argument to TryGuessEffectDuration and the wait in seconds after a
        /// reveal.
        /// </summary>
        private const float DarkenedRefugeeColor = 0.1f;

        public GameObject RefugeePackUIObject;
        public GameObject ForwardCanvas;
        public GameObject UILights;
        public GameObject Bus;
        public GameObject OkButton;
        public List<RefugeePackModelSlot> ModelSlots = new List<RefugeePackModelSlot>();
        public List<Sprite> CategorySprites;
        public List<Button> RefugeeButtons = new List<Button>();
        public GameObject RefugeeAppearVfx;
        public List<GameObject> GradeVfxPrefabs;

        private Animator busAnimator;

        private float refugeeAppearVfxDuration;

        /// <summary>
        /// refugeeIDs, revealedRefugees, refugeeRenderers and loadedRefugeeModels are parallel
        /// lists indexed by refugee position. That position also indexes ModelSlots and
        /// RefugeeButtons.
        /// </summary>
        private List<string> refugeeIDs = new List<string>();
        private List<GameObject> loadedRefugeeModels = new List<GameObject>();
        private List<List<Renderer>> refugeeRenderers = new List<List<Renderer>>();
        private List<GameObject> spawnedGradeVfx = new List<GameObject>();

        private List<bool> revealedRefugees = new List<bool>();

        /// <summary>
        /// Set by a background click. While it is true, the pop-out loop snaps each model to its
        /// end state and skips the pop-out sound and appear effect.
        /// </summary>
        private bool skipStep;

        private static Context context
        {
            get { return MainContext.Instance; }
        }
        private ILoggerHandler logger
        {
            get
            {
                return context.GetInstance<ILoggerHandler>(true);
            }
        }

        private IStaticDataModel staticData
        {
            get
            {
                return context.GetInstance<IStaticDataModel>(true);
            }
        }

        private SimulationManager simManager
        {
            get
            {
                return context.GetInstance<SimulationManager>(true);
            }
        }

        private WorldEngine worldEngine
        {
            get
            {
                return context.GetInstance<WorldEngine>(true);
            }
        }

        private HomeSiteManager homeSiteManager
        {
            get
            {
                return context.GetInstance<HomeSiteManager>(true);
            }
        }
        private HomeSiteAudioManager homeSiteAudioManager
        {
            get
            {
                return context.GetInstance<HomeSiteAudioManager>(true);
            }
        }
        private AudioManager audioManager
        {
            get
            {
                return context.GetInstance<AudioManager>(true);
            }
        }
        private UserRefugeeManager userRefugeeManager
        {
            get
            {
                return context.GetInstance<UserRefugeeManager>(true);
            }
        }

        private PeopleInfoUIManager peopleInfoUIManager
        {
            get
            {
                return context.GetInstance<PeopleInfoUIManager>(true);
            }
        }

        private GameNotificationManager gameNotificationManager
        {
            get
            {
                return context.GetInstance<GameNotificationManager>(true);
            }
        }

        private StoreUIManager storeUIManager
        {
            get
            {
                return context.GetInstance<StoreUIManager>(true);
            }
        }


        /// <summary>
        /// The true argument lets the animator be found even while the bus is inactive, which it is
        /// during the purchase setup.
        /// </summary>
        private void Start()
        {
            busAnimator = Bus.GetComponentInChildren<Animator>(true);
            refugeeAppearVfxDuration = EffectHandler.TryGuessEffectDuration(RefugeeAppearVfx, DarkenedRefugeeColor);
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// The world input increment here is paired with the decrement in OnOkButtonClicked.
        /// Badges, buttons, the OK button and the bus stay hidden until the sequence enables them.
        /// </summary>
        public void OnRefugeePackPurchaseSuccessful(List<string> refugeeIDs)
        {
            homeSiteManager.InputManager.BlockWorldInput++;
            gameNotificationManager.SetPaused(true);
            gameNotificationManager.ToggleVisibility(false);
            homeSiteAudioManager.allowedSoundGroup = SceneAudioManager.SoundGroups.Refugee_Pack;
            homeSiteAudioManager.StopHomeSiteBGM();
            audioManager.StopAll();
            homeSiteAudioManager.PlayRefugeePackBGM();

            RefugeePackUIObject.SetActive(true);
            ForwardCanvas.SetActive(true);
            UILights.SetActive(true);
            Bus.SetActive(false);
            for (int i = 0; i < ModelSlots.Count; i++)
            {
                ModelSlots[i].CategoryBadge.gameObject.SetActive(false);
            }
            for (int i = 0; i < RefugeeButtons.Count; i++)
            {
                RefugeeButtons[i].gameObject.SetActive(false);
            }
            OkButton.SetActive(false);

            StartCoroutine(RefugeePackSequence(refugeeIDs));
        }

        /// <summary>
        /// Refugee buttons become active only after RefugeePackSequence has filled
        /// revealedRefugees, so the index is valid by then. The first click reveals the refugee,
        /// and later clicks reopen its info without fading again.
        /// </summary>
        public void OnRefugeeClicked(int index)
        {
            if (!revealedRefugees[index])
            {
                ForwardCanvas.SetActive(false);
                StartCoroutine(RefugeeReveal(index));
            }
            else
            {
                UILights.SetActive(false);
                peopleInfoUIManager.DisplayPeopleInfo(worldEngine.SiteUserData, refugeeIDs[index], true, OnCloseRefugeePopup, PeopleInfoUIManager.ShowMode.Refugee_Pack);
            }
        }

        /// <summary>
        /// The refugee is marked revealed before the fade, so a click during the fade opens its
        /// info instead of starting a second reveal. The background click also skips it when
        /// looking for the next unrevealed refugee.
        /// </summary>
        private IEnumerator RefugeeReveal(int index)
        {
            revealedRefugees[index] = true;
            ModelSlots[index].CategoryBadge.gameObject.SetActive(true);

            var colorChanger = new SmoothValueInterpolation();
            // Brightens the grey level linearly from 0.1 to 1 over 0.3 seconds.
            colorChanger.Initialize(DarkenedRefugeeColor, 1f, 0.3f, SmoothValueInterpolation.InterpolationType.Linear);

            yield return null;

            homeSiteAudioManager.PlaySoundEffect(AudioDataType.Refugee_Pack_Refugee_Reveal, SceneAudioManager.SoundGroups.Refugee_Pack);

            while (colorChanger.IsRunning)
            {
                colorChanger.Update(Time.deltaTime);

                for (int i = 0; i < refugeeRenderers[index].Count; i++)
                {
                    // Accessing Renderer.material gives each renderer its own material instance,
                    // so tinting one refugee leaves the others untouched.
                    refugeeRenderers[index][i].material.color = new Color(colorChanger.CurrentValue, colorChanger.CurrentValue, colorChanger.CurrentValue, 1f);
                }

                yield return null;
            }

            yield return new WaitForSeconds(DarkenedRefugeeColor);

            UILights.SetActive(false);

            peopleInfoUIManager.DisplayPeopleInfo(worldEngine.SiteUserData, refugeeIDs[index], true, OnCloseRefugeePopup, PeopleInfoUIManager.ShowMode.Refugee_Pack);
        }

        /// <summary>
        /// Undoes the purchase setup and destroys every cloned model and grade effect. The ID and
        /// reveal lists are replaced at the start of the next sequence instead of being cleared
        /// here.
        /// </summary>
        public void OnOkButtonClicked()
        {
            homeSiteManager.InputManager.BlockWorldInput--;
            RefugeePackUIObject.SetActive(false);
            gameNotificationManager.SetPaused(false);
            gameNotificationManager.ToggleVisibility(true);
            homeSiteAudioManager.allowedSoundGroup = SceneAudioManager.SoundGroups.Default;
            homeSiteAudioManager.PlayGeneralButtonSound();
            homeSiteAudioManager.StopRefugeePackBGM();
            homeSiteAudioManager.PlayHomeSiteBGM();
            for (int i = 0; i < loadedRefugeeModels.Count; i++)
            {
                Destroy(loadedRefugeeModels[i]);
            }
            loadedRefugeeModels.Clear();
            for (int i = 0; i < spawnedGradeVfx.Count; i++)
            {
                Destroy(spawnedGradeVfx[i]);
            }
            spawnedGradeVfx.Clear();
            refugeeRenderers.Clear();
            storeUIManager.OpenStoreUI();
        }

        /// <summary>
        /// The bus trigger and skipStep are always set. A refugee reveal starts only once a refugee
        /// button is active, meaning the sequence has finished, and then only for the first
        /// unrevealed refugee. The four named sounds are stopped on every click.
        /// </summary>
        public void OnBackgroundButtonClicked()
        {
            busAnimator.SetTrigger(BusAnimatorClickTrigger);
            skipStep = true;
            if (RefugeeButtons.Find(button => button.gameObject.activeSelf) != null)
            {
                for (int i = 0; i < revealedRefugees.Count; i++)
                {
                    if (!revealedRefugees[i])
                    {
                        StartCoroutine(RefugeeReveal(i));
                        break;
                    }
                }
            }
            audioManager.Stop(AudioDataType.Refugee_Pack_Refugee_Reveal, homeSiteAudioManager.name);
            audioManager.Stop(AudioDataType.Refugee_Pack_Refugee_Popout, homeSiteAudioManager.name);
            audioManager.Stop(AudioDataType.Bus_Door, homeSiteAudioManager.name);
            audioManager.Stop(AudioDataType.Bus_Appear, homeSiteAudioManager.name);
        }
        #endregion

        #region Helper Methods
        private IEnumerator RefugeePackSequence(List<string> refugeePackIDs)
        {
            MonobehaviourUtil.TranslateLayer(Bus.transform, "UI_EnableModel");
            Bus.SetActive(true);
            int idleStateHash = Animator.StringToHash(BusAnimatorIdleState);
            // Polls each frame until base layer 0 of the bus animator reports the Idle state.
            while (busAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash != idleStateHash)
            {
                yield return null;
            }
            refugeeIDs = refugeePackIDs;
            loadedRefugeeModels = new List<GameObject>(refugeeIDs.Count);
            revealedRefugees = new List<bool>(refugeeIDs.Count);
            for (int i = 0; i < refugeeIDs.Count; i++)
            {
                revealedRefugees.Add(false);
            }
            var allRefugeesAreLoaded = false;
            // Each pass stops at the first refugee whose world object or physical object is
            // missing, then retries on the next frame until all of them exist.
            while (!allRefugeesAreLoaded)
            {
                allRefugeesAreLoaded = true;
                for (int i = 0; i < refugeeIDs.Count && allRefugeesAreLoaded; i++)
                {
                    var worldObject = worldEngine.GetWorldObjectFromId(refugeeIDs[i]);
                    allRefugeesAreLoaded &= (worldObject != null);
                    if (worldObject != null)
                    {
                        var physObject = simManager.GetPhysicalObjectForWorldObject(worldObject);
                        allRefugeesAreLoaded &= (physObject != null);
                    }
                }
                if (!allRefugeesAreLoaded)
                {
                    yield return null;
                }
            }
            MonobehaviourUtil.TranslateLayer(Bus.transform, "UI_DisableModel");
            busAnimator.SetTrigger(BusAnimatorClickTrigger);
            refugeeRenderers = new List<List<Renderer>>();
            // Clears any skip request made while waiting, so the first pop-out is not skipped by
            // an earlier click.
            skipStep = false;
            for (int i = 0; i < refugeeIDs.Count; i++)
            {
                var worldObject = worldEngine.GetWorldObjectFromId(refugeeIDs[i]);
                var physObject = simManager.GetPhysicalObjectForWorldObject(worldObject);

                var refugeeModel = UnityEngine.Object.Instantiate(physObject.VisualObject);

                var refugeeData = userRefugeeManager.GetRefugeeData(refugeeIDs[i], false);

                var modelTransform = refugeeModel.transform;
                // Refugee i goes into ModelSlots[i], so there must be at least as many slots as
                // refugee IDs.
                modelTransform.SetParent(ModelSlots[i].ModelSlot);

                var startPosition = ModelSlots[i].transform.parent.position;
                var endPosition = ModelSlots[i].ModelSlot.position;

                modelTransform.position = startPosition;
                modelTransform.rotation = Quaternion.Euler(0f, 180f, 0f);
                // Each model starts at the slot's parent position, at zero scale, turned 180
                // degrees about Y.
                modelTransform.localScale = Vector3.zero;
                MonobehaviourUtil.TranslateLayer(modelTransform, "UI_EnableModel");

                var renderers = new List<Renderer>(refugeeModel.GetComponentsInChildren<Renderer>(true));
                refugeeRenderers.Add(renderers);
                for (int j = 0; j < renderers.Count; j++)
                {
                    // Every renderer starts darkened to the 0.1 grey level until RefugeeReveal
                    // brightens it.
                    renderers[j].material.color = new Color(DarkenedRefugeeColor, DarkenedRefugeeColor, DarkenedRefugeeColor, 1f);
                }

                refugeeModel.SetActive(true);
                loadedRefugeeModels.Add(refugeeModel);


                var translator = new SmoothValueInterpolation();
                // Moves from 0 to 1 over 0.4 seconds with square root easing, driving both
                // position and scale.
                translator.Initialize(0f, 1f, 0.4f, SmoothValueInterpolation.InterpolationType.SquareRoot);
                yield return null;

                if (!skipStep)
                {
                    homeSiteAudioManager.PlaySoundEffect(AudioDataType.Refugee_Pack_Refugee_Popout, SceneAudioManager.SoundGroups.Refugee_Pack);
                }
                // Once skipStep is true, it stays true for the rest of this loop. The current
                // model and every later one therefore snap into place without sound or appear
                // effect.
                while (translator.IsRunning)
                {
                    if (!skipStep)
                    {
                        translator.Update(Time.deltaTime);
                        modelTransform.position = Vector3.Lerp(startPosition, endPosition, translator.CurrentValue);
                        modelTransform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, translator.CurrentValue);
                        yield return null;
                    }
                    else
                    {
                        modelTransform.position = endPosition;
                        modelTransform.localScale = Vector3.one;
                        break;
                    }
                }
                var vfxSlotTransform = ModelSlots[i].VfxSlot;
                if (!skipStep)
                {
                    var appearVfx = UnityEngine.Object.Instantiate(RefugeeAppearVfx, vfxSlotTransform.position, vfxSlotTransform.rotation, vfxSlotTransform);
                    UnityEngine.Object.Destroy(appearVfx, refugeeAppearVfxDuration);
                }
                // The grade effect spawns for every refugee, including skipped ones.
                StartCoroutine(ShowGradeVFX(refugeeAppearVfxDuration, refugeeData.Grade, vfxSlotTransform));
                // The sprite is chosen by the numeric value of AbilityCategory, so CategorySprites
                // must follow the enum's order.
                ModelSlots[i].CategoryBadge.sprite = CategorySprites[(int)refugeeData.AbilityCategory];
            }
            skipStep = false;

            yield return new WaitForSeconds(0.2f);

            // Every refugee button is enabled, whatever the number of refugees.
            for (int i = 0; i < RefugeeButtons.Count; i++)
            {
                RefugeeButtons[i].gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// The prefab is chosen by the numeric value of the grade. A null entry spawns nothing for
        /// that grade, and spawned effects are tracked so OnOkButtonClicked can destroy them.
        /// </summary>
        private IEnumerator ShowGradeVFX(float delay, GradeEnum grade, Transform parent)
        {
            var vfxPrefab = GradeVfxPrefabs[(int)grade];
            if (vfxPrefab)
            {
                spawnedGradeVfx.Add(UnityEngine.Object.Instantiate(vfxPrefab, parent.position, parent.rotation, parent));
            }
            yield return null;
        }            

        /// <summary>
        /// The lights and canvas are restored after each info popup closes. The OK button appears
        /// only once every refugee has been revealed.
        /// </summary>
        private void OnCloseRefugeePopup()
        {
            UILights.SetActive(true);
            ForwardCanvas.SetActive(true);
            for (int i = 0; i < revealedRefugees.Count; i++)
            {
                if (!revealedRefugees[i])
                {
                    return;
                }
            }
            OkButton.SetActive(true);
        }
        #endregion
    }
}
