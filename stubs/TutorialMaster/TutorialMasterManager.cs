// Stand-in for the tutorial master package: keeps the current tutorial and stage and sends the events
// the scene gave each stage when it begins.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace HardCodeLab.TutorialMaster
{
    public class TutorialMasterManager : MonoBehaviour
    {
        public List<Tutorial> Tutorials = new List<Tutorial>();

        /// <summary>The running tutorial's index, -1 when none runs.</summary>
        public int ActiveTutorialIndex { get; private set; } = -1;
        public int ActiveStageIndex { get; private set; }

        public void StartTutorial(int index)
        {
            ActiveTutorialIndex = index;
            ActiveStageIndex = 0;
            EnterStage();
        }

        /// <summary>Goes on to the next stage; after the last one the tutorial ends.</summary>
        public void NextStage()
        {
            if (ActiveTutorialIndex < 0) return;
            ActiveStageIndex++;
            if (ActiveStageIndex >= Tutorials[ActiveTutorialIndex].Stages.Count) ActiveTutorialIndex = -1;
            else EnterStage();
        }

        void EnterStage()
        {
            Tutorials[ActiveTutorialIndex].Stages[ActiveStageIndex].Events.OnStageEnter.Invoke();
        }
    }

    [System.Serializable]
    public class Tutorial
    {
        public List<Stage> Stages = new List<Stage>();
    }

    [System.Serializable]
    public class Stage
    {
        public StageModules Modules = new StageModules();
        public StageEvents Events = new StageEvents();
    }

    [System.Serializable]
    public class StageEvents
    {
        public UnityEvent OnStageEnter = new UnityEvent();
    }

    [System.Serializable]
    public class StageModules
    {
        public List<ArrowModule> Arrows = new List<ArrowModule>();
    }

    [System.Serializable]
    public class ArrowModule
    {
        public ArrowModuleSettings Settings = new ArrowModuleSettings();
    }

    [System.Serializable]
    public class ArrowModuleSettings
    {
        /// <summary>The UI element the arrow points at.</summary>
        public RectTransform UITarget;
    }
}
