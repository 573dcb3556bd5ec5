/*
 * Builds the challenge editor's panel of number inputs and connects it to ChallengeMapEditor and
 * to the generate, load and save panels. Initialize finds or receives the hex grid. Only when the
 * configurations are loaded does it build the inputs, initialize the editor and panels, and
 * rebuild the layout at the end of the frame. Each input reports changes through a callback that
 * forwards to the editor, which marks the challenge as changed. Generating or loading rebuilds
 * every input from the resulting data, and opening either of those panels with unsaved changes
 * first offers to save.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelviNia.Configs;
using SelviNia.Gameplay;
using SelviNia.Loca;
using SelviNia.Map;
using SelviNia.Map.Editor;
using SelviNia.UI;
using SelviNia.Utilities;
using UnityEngine;


namespace SelviNia.Challenges.Editor
{
    public class ChallengeMapEditorUi : MonoBehaviour
    {
        #region VARS

        #region UI

        [Header("UI")]
        [SerializeField] private TMPLocalization challengeName;
        [SerializeField] private RectTransform buildingsContainer;
        [SerializeField] private RectTransform extrasContainer;
        [SerializeField] private RectTransform objectivesContainer;
        [SerializeField] private NumInputButton numInputButtonPrefab;
        [SerializeField] private GenerateChallengePanel generateChallengePanel;
        [SerializeField] private LoadChallengePanel loadChallengePanel;
        [SerializeField] private SaveChallengePanel saveChallengePanel;
        
        [SerializeField] private string newDialogHeadingLoca = "ui_new";
        [SerializeField] private string newDialogTextLoca = "ui_save_before";
        
        [SerializeField] private DialogPanel dialogPanel;
        /// <summary>
        /// Every input created by CreateUi, kept so the next rebuild can destroy them.
        /// </summary>
        [SerializeField] private List<NumInputButton> inputButtons = new List<NumInputButton>();

        #endregion

        #region Reference

        [SerializeField] private ChallengeMapEditor challengeMapEditor;
        [SerializeField] private HexMapEditor hexMapEditor;

        #endregion

        #region Layout

        [Header("Layout")]
        [SerializeField, Tooltip("Will be rebuild in this exact order!")] private List<RectTransform> forcedRebuildTransforms = new List<RectTransform>();
        
        #endregion

        #endregion

        #region INIT

        public void Initialize()
        {
            // Looks the grid up by its object name; if it is missing or lacks a HexGrid, the
            // exception is swallowed and nothing is initialized.
            try
            {
                var hexGrid = GameObject.Find("Hex Grid").GetComponent<HexGrid>();
                Initialize(hexGrid);
            }
            catch (Exception e)
            {
            }
        }

        public void Initialize(HexGrid hexGrid)
        {
            hexMapEditor = hexGrid.hexMapEditor;

            // Without loaded configurations there is nothing to list inputs from, so the whole
            // setup is skipped and the panels stay unwired.
            if (Configurations._configs != null)
            {
                // Called without data, so each input starts at 0.
                CreateUi();
                
                challengeMapEditor.Initialize(hexGrid);

                generateChallengePanel.Initialize(dialogPanel, GenerateNexChallenge, OnOpenGenerateOrLoad);
                loadChallengePanel.Initialize(dialogPanel, LoadChallenge, OnOpenGenerateOrLoad);
                saveChallengePanel.Initialize(dialogPanel, SaveChallenge);

                // Deferred to the end of the frame so the freshly instantiated inputs are in place
                // before the forced rebuild.
                StartCoroutine(RebuildLayoutAtEndOfFrame());
            }
        }
        
        #endregion

        #region Challenge

        /// <summary>
        /// CreateUi is called with the generated data, so the counts show its values.
        /// </summary>
        private void GenerateNexChallenge(ChallengeData data, Action OnGenerated)
        {
            // The label is set before generation finishes and names no file until a save sets it
            // from the chosen path.
            challengeName.SetLoca("new...");
            challengeMapEditor.GenerateNewChallenge(data, onGenerated:
                () =>
                {
                    OnGenerated?.Invoke();
                    CreateUi(data);
                }
            );
        }

        private void LoadChallenge(string fileName, Action<bool> onLoaded = null)
        {
            // The label is set from the path before the load result is known: the filename with
            // every occurrence of saveAppendix removed.
            challengeName.SetLoca(fileName.PathToFilename().Replace(ChallengeData.saveAppendix, ""));
            
            challengeMapEditor.LoadChallenge(fileName, onloaded: (success, data) =>
            {
                onLoaded(success);
                // On failure data is null, so every input is rebuilt showing 0 while the editor
                // keeps its empty challenge.
                CreateUi(data);
            });
        }

        private void SaveChallenge(string fileName, Action<bool> onSaved = null)
        {
            challengeName.SetLoca(fileName.PathToFilename().Replace(ChallengeData.saveAppendix, ""));
            challengeMapEditor.SaveChallenge(fileName, onSaved);
        }
        
        #endregion

        private void OnOpenGenerateOrLoad()
        {
            // Nothing is shown when there are no unsaved changes. The opening panel is not held
            // back: the positive option opens the save panel, and any other option does nothing
            // here.
            if (challengeMapEditor.HasChanges)
            {
                dialogPanel.ShowDialog(DialogType.YesNo, 
                    newDialogHeadingLoca, 
                    newDialogTextLoca, 
                    (option, s) =>
                {
                    if (option == DialogOption.Positive)
                    {
                        saveChallengePanel.ActivateContent(true);
                    }
                });
            }
        }

        public void CreateUi(ChallengeData challengeData = null)
        {
            // Old inputs are destroyed first so that repeated calls replace them rather than
            // adding duplicates.
            foreach (var inputButton in inputButtons)
            {
                Destroy(inputButton.gameObject);
            }
            inputButtons.Clear();
                
            // Buildings, extras and ranking goals are created in that order, each group in its own
            // container.
            CreateBuildingsUi(challengeData);
            CreateExtrasUi(challengeData);
            CreateChallengesUi(challengeData);
        }
        
        #region UI   

        public void CreateBuildingsUi(ChallengeData challengeData = null)
        {
            var buildings = Configurations._configs.buildings.GetAllBuildings();
            for (int i = 0; i < buildings.Length; i++)
            {
                var building = buildings[i];
                // Buildings of type None get no input.
                if (building.BuildingType != BuildingType.None)
                {
                    var count = 0;
                    
                    if (challengeData != null)
                    {
                        // The first stack of this type supplies the count; for example, a stack of
                        // this type with count 3 shows "3", and a type absent from the data shows
                        // 0.
                        var buildingStack = challengeData.buildings.FirstOrDefault(x => x.buildingType == building.BuildingType);
                        if (buildingStack != null)
                        {
                            count = buildingStack.count;
                        }
                    }
                    
                    var ibtn = Instantiate(numInputButtonPrefab, buildingsContainer);
                    ibtn.SetBuilding(building, count.ToString(), OnBuildingCountChanged);
                    inputButtons.Add(ibtn);
                }
            }
        }
        
        public void CreateExtrasUi(ChallengeData challengeData = null)
        {
            var extras = Configurations._configs.extraCards.GetAllSelectableExtras();
            
            foreach (var extra in extras)
            {
                // Null entries and the None card type are skipped.
                if (extra != null && extra.CardType != ExtraCardType.None)
                {
                    var count = 0;
                    
                    if (challengeData != null)
                    {
                        var extraStack = challengeData.extras.FirstOrDefault(x => x.cardType == extra.CardType);
                        if (extraStack != null)
                        {
                            count = extraStack.count;
                        }
                    }
                    
                    var ibtn = Instantiate(numInputButtonPrefab, extrasContainer);
                    ibtn.SetExtra(extra, count.ToString(), OnExtraCountChanged);
                    inputButtons.Add(ibtn);
                }
            }
        }
        
        public void CreateChallengesUi(ChallengeData challengeData = null)
        {
            // One button per ranking goal (the rankings above None; Locked has no goal).
            foreach (var rank in Enum.GetValues(typeof(MapRanking)))
            {
                // Enum.GetValues lists the values in ascending numeric order, so the goal inputs
                // appear in that order.
                if ((MapRanking) rank > MapRanking.None)
                {
                    var count = 0;
                    
                    if (challengeData != null)
                    {
                        // The stored goal for this ranking becomes the shown value.
                        count = challengeData.GetChallengeRankingValue((MapRanking) rank);
                    }
                    
                    var ibtn = Instantiate(numInputButtonPrefab, objectivesContainer);
                    ibtn.SetMapRanking((MapRanking) rank, count.ToString(), OnMapPointsChanged);
                    inputButtons.Add(ibtn);
                }
            }
        }

        #endregion
        
        #region UI Callbacks

        /// <summary>
        /// Each of these callbacks forwards to the editor, which also marks the challenge as
        /// changed.
        /// </summary>
        public void OnBuildingCountChanged(BuildingType building, int count)
        {
            challengeMapEditor.SetBuilding(building, count);
        }
        
        public void OnExtraCountChanged(ExtraCardType extra, int count)
        {
            challengeMapEditor.SetExtra(extra, count);
        }
        
        public void OnMapPointsChanged(MapRanking ranking, int points)
        {
            challengeMapEditor.SetMapPoints(ranking, points);
        }
        
        public void OnObjectiveAdded()
        {
        }
        
        public void OnObjectiveChanged()
        {
            
        }
        
        #endregion
        
        
        #region Layout

        private IEnumerator RebuildLayoutAtEndOfFrame()
        {
            yield return new WaitForEndOfFrame();
            RebuildLayout();
        }

        /// <summary>
        /// Call to manually ReBuild Layout. Put your LayoutRebuilder RectTransform here!
        /// </summary>
        public void RebuildLayout()
        {
            Helper.ForceRebuildLayouts(forcedRebuildTransforms);
        }
        
        #endregion
    }
}
