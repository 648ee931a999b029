// Home's mission window: the scout camp's list of missions and a mission's screen.
using System;
using System.Linq;
using Obbenor.Game.Data;
using Obbenor.Game.UI;
using UnityEngine;

namespace Obbenor.Host
{
    public static partial class GameScenes
    {
        // The scout camp's mission window, hidden until opened: its list of missions (one entry
        // prefab) and the mission's screen, each showing an icon for each grade of refugee a
        // mission can give.
        static void Missions(MissionUIManager missionUIManager)
        {
            missionUIManager.MissionCanvas = Hidden(missionUIManager, "MissionCanvas");
            GameObject list = new GameObject("MissionList", typeof(RectTransform));
            list.transform.SetParent(missionUIManager.MissionCanvas.transform);
            missionUIManager.MissionListTransform = (RectTransform)list.transform;
            GameObject entryPrefab = StandInScenes.NewPrefab("MissionEntry");
            MissionEntryUI entry = entryPrefab.AddComponent<MissionEntryUI>();
            // Each row's own name, time, cost and grade icons.
            entry.MissionNameText = StandInScenes.NewPrefab("MissionNameText", entryPrefab).AddComponent<UnityEngine.UI.Text>();
            entry.RequireTimeText = StandInScenes.NewPrefab("RequireTimeText", entryPrefab).AddComponent<UnityEngine.UI.Text>();
            entry.RequireCostText = StandInScenes.NewPrefab("RequireCostText", entryPrefab).AddComponent<UnityEngine.UI.Text>();
            entry.GettableGradeIconList = Enum.GetNames(typeof(GradeEnum)).Select(grade => StandInScenes.NewPrefab(grade, entryPrefab)).ToArray();
            StandInScenes.FillPlaceholders(entryPrefab);
            missionUIManager.MissionEntryPrefab = entryPrefab;
            missionUIManager.MissionScreen = Child<MissionScreenUI>(missionUIManager, "MissionScreen");
            missionUIManager.MissionScreen.MissionScreenObject = Hidden(missionUIManager.MissionScreen, "MissionScreenObject");
            missionUIManager.MissionScreen.GettableGradeIconList = new GameObject[Enum.GetValues(typeof(GradeEnum)).Length];
        }
    }
}
