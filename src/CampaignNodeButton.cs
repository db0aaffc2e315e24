/*
 * Drives how one campaign map node looks in each mission state. It swaps the 2D node sprite and
 * the star count label, turns the splatter and halo on or off, and sets the path bar for the
 * current character. Each state setter picks the path bar the same way, and falls back to the base
 * NodeButton behaviour when the 2D sprite is missing. GrowNodeLink has iTween feed values from 0
 * to 1 into SetCurrentNodeLinkValue, and IsNodeLinkGrowing reports whether that run has finished.
 * The progress queries read saved level results and campaign progress for the node's missions.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Rules;

public class CampaignNodeButton : NodeButton
{
    public MedalContainerModule m_medalContainer;
    
    public UISprite SpriteFor2dNode;

    public UILabel ChallengeCompleteNumber;
    public UISprite Splatter;
    public UISprite Halo;

    /// <summary>
    /// Path bar sprites leading to this node. With exactly one bar, that bar is used whatever its
    /// name. With more than one, the first whose object name contains the current character's name
    /// is used, and if none match, no bar is touched.
    /// </summary>
    public UISprite[] NodeLink;
    public string SubwayLine;

    public bool isMinorNode;

    /// <summary>
    /// Set by GrowNodeLink and cleared once SetCurrentNodeLinkValue receives a value of 1 or more.
    /// </summary>
    private bool isGrowingNodeLink = false;
    /// <summary>
    /// Makes SetComplete, SetSelectedComplete and SetEverythingFound use the completed-line bar
    /// sprite instead of the plain one, so it must be set before those calls.
    /// </summary>
    private bool isSubwayLineComplete = false;
    /// <summary>
    /// Scale captured by SetNodeSpriteScale; until that runs it holds Vector3's default of zero,
    /// which is what TweenNodeSprite would tween to.
    /// </summary>
    private Vector3 originalNodeSpriteSize;

    /// <summary>
    /// Path bar sprite names used by the state setters; the three further down are for the node
    /// sprite itself.
    /// </summary>
    readonly private string SubwayLineCompleted = "ui_campaignUI_barcomplete";
    readonly private string NewPathUnlocked = "ui_campaignUI_barprogress";
    readonly private string PathInProgress = "ui_campaignUI_bar";

    readonly private string NodeCompleted = "ui_campaignUI_mapNodeAltPath";
    readonly private string NewNode = "ui_campaignUI_mapNodeSelected";
    readonly private string LockedNode = "ui_campaignUI_mapNodeDefault";

    readonly private string EverythingFoundForNode = "ui_campaignUI_mapNodeLocked";

	// Use this for initialization
    new void Awake()
    {
        // Children are searched only when the label was not assigned. The search includes inactive
        // children and takes the first label named stat_value_label.
        if(ChallengeCompleteNumber == null)
        {
            //This happens for campaign nodes but will not benefit from having it set in prefabTuningData
            UILabel[] ChildrenLabels = gameObject.GetComponentsInChildren<UILabel>(true);
            for(int i = 0; i < ChildrenLabels.Length; i++)
            {
                if(ChildrenLabels[i].name.Equals("stat_value_label"))
                {
                    ChallengeCompleteNumber = ChildrenLabels[i];
                    break;
                }
            }
        }
    }

    public void SetSubwayLineComplete(bool isComplete)
    {
        isSubwayLineComplete = isComplete;
    }

    /// <summary>
    /// Shows the locked node and hides the label, splatter and halo. Unlike the other state
    /// setters, it activates the chosen path bar instead of requiring it to be active, and it
    /// leaves the bar's sprite unchanged.
    /// </summary>
    public override void SetDisabled(Mission mission)
    {
        RelatedObjectsSetEnabled(false);
        if(SpriteFor2dNode != null)
        {
            SpriteFor2dNode.spriteName = LockedNode;

            if (ChallengeCompleteNumber != null)
            {
                ChallengeCompleteNumber.gameObject.SetActive(false);
            }

            if (Splatter != null)
            {
                Splatter.enabled = false;
            }

            if (Halo != null)
            {
                Halo.enabled = false;
            }

            UISprite nodeLink = null;
            // With zero bars the loop below finds nothing and nodeLink stays null, so the bar step
            // is skipped.
            if (NodeLink.Length == 1)
            {
                nodeLink = NodeLink[0];
            }
            else
            {
                for (int i = 0; i < NodeLink.Length; ++i)
                {
                    if (NodeLink[i].name.Contains(Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.currentCharacterName))
                    {
                        nodeLink = NodeLink[i];
                        break;
                    }
                }
            }

            if (nodeLink != null)
            {
                nodeLink.gameObject.SetActive(true);
            }
        }
        else
        {
            base.SetDisabled(mission);
        }
    }

    /// <summary>
    /// Empty override, so the base version does not run for this node.
    /// </summary>
    public override void SetMissionsCompleted(List<Mission> missions, List<Mission> missionsCompleted)
    {
    }

    public override void SetComplete(Mission mission)
    {
        if(SpriteFor2dNode != null)
        {
            SpriteFor2dNode.spriteName = NodeCompleted;

            if (ChallengeCompleteNumber != null)
            {
                ChallengeCompleteNumber.gameObject.SetActive(true);
            }

            if (Splatter != null)
            {
                Splatter.enabled = true;
            }

            if (Halo != null)
            {
                Halo.enabled = false;
            }

            UISprite nodeLink = null;
            if (NodeLink.Length == 1)
            {
                nodeLink = NodeLink[0];
            }
            else
            {
                for (int i = 0; i < NodeLink.Length; ++i)
                {
                    if (NodeLink[i].name.Contains(Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.currentCharacterName))
                    {
                        nodeLink = NodeLink[i];
                        break;
                    }
                }
            }

            // Only a bar that is already active is restyled, so a bar hidden with
            // EnableNodeLink(false) keeps its current look.
            if (nodeLink != null && nodeLink.gameObject.activeInHierarchy)
            {
                nodeLink.spriteName = PathInProgress;
                if (isSubwayLineComplete)
                {
                    nodeLink.spriteName = SubwayLineCompleted;
                }
            }
        }
        else
        {
            base.SetComplete(mission);
        }
    }

    /// <summary>
    /// Current node: the halo is shown and the number label is hidden.
    /// </summary>
    public override void SetInProgress(Mission mission)
    {
        if(SpriteFor2dNode != null)
        {
            SpriteFor2dNode.spriteName = NewNode;

            if (ChallengeCompleteNumber != null)
            {
                ChallengeCompleteNumber.gameObject.SetActive(false);
            }

            if (Splatter != null)
            {
                Splatter.enabled = true;
            }

            if (Halo != null)
            {
                Halo.enabled = true;
            }

            UISprite nodeLink = null;
            if (NodeLink.Length == 1)
            {
                nodeLink = NodeLink[0];
            }
            else
            {
                for (int i = 0; i < NodeLink.Length; ++i)
                {
                    if (NodeLink[i].name.Contains(Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.currentCharacterName))
                    {
                        nodeLink = NodeLink[i];
                        break;
                    }
                }
            }

            if (nodeLink != null && nodeLink.gameObject.activeInHierarchy)
            {
                // Switching to Filled lets fillAmount, reset by SetNodeLinksToZero and driven by
                // GrowNodeLink, control how much of the bar is drawn.
                nodeLink.spriteName = NewPathUnlocked;
                nodeLink.type = UIBasicSprite.Type.Filled;
            }
        }
        else
        {
            base.SetInProgress(mission);
        }
    }

    /// <summary>
    /// Left empty, so no collect state is shown and the base version does not run.
    /// </summary>
    public override void SetCollect(Mission mission)
    {
    
    }

    /// <summary>
    /// Same display as SetComplete, except the bar is also switched to Filled.
    /// </summary>
    public override void SetSelectedComplete(Mission mission)
    {
        if(SpriteFor2dNode != null)
        {
            SpriteFor2dNode.spriteName = NodeCompleted;

            if (ChallengeCompleteNumber != null)
            {
                ChallengeCompleteNumber.gameObject.SetActive(true);
            }

            if (Splatter != null)
            {
                Splatter.enabled = true;
            }

            if (Halo != null)
            {
                Halo.enabled = false;
            }

            UISprite nodeLink = null;
            if (NodeLink.Length == 1)
            {
                nodeLink = NodeLink[0];
            }
            else
            {
                for (int i = 0; i < NodeLink.Length; ++i)
                {
                    if (NodeLink[i].name.Contains(Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.currentCharacterName))
                    {
                        nodeLink = NodeLink[i];
                        break;
                    }
                }
            }

            if (nodeLink != null && nodeLink.gameObject.activeInHierarchy)
            {
                nodeLink.spriteName = PathInProgress;
                nodeLink.type = UIBasicSprite.Type.Filled;
                if (isSubwayLineComplete)
                {
                    nodeLink.spriteName = SubwayLineCompleted;
                }
            }
        }
        else
        {
            base.SetSelectedComplete(mission);
        }
    }

    /// <summary>
    /// Same display as SetInProgress, except the bar's sprite type is left as it is.
    /// </summary>
    public override void SetSelectedInProgress(Mission mission)
    {
        if(SpriteFor2dNode != null)
        {
            SpriteFor2dNode.spriteName = NewNode;

            if (ChallengeCompleteNumber != null)
            {
                ChallengeCompleteNumber.gameObject.SetActive(false);
            }

            if (Splatter != null)
            {
                Splatter.enabled = true;
            }

            if (Halo != null)
            {
                Halo.enabled = true;
            }

            UISprite nodeLink = null;
            if (NodeLink.Length == 1)
            {
                nodeLink = NodeLink[0];
            }
            else
            {
                for (int i = 0; i < NodeLink.Length; ++i)
                {
                    if (NodeLink[i].name.Contains(Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.currentCharacterName))
                    {
                        nodeLink = NodeLink[i];
                        break;
                    }
                }
            }

            if (nodeLink != null && nodeLink.gameObject.activeInHierarchy)
            {
                nodeLink.spriteName = NewPathUnlocked;
            }
        }
        else
        {
            base.SetSelectedInProgress(mission);
        }
    }

    /// <summary>
    /// Left empty, so the base cooldown display does not run.
    /// </summary>
    public override void SetCooldown(Mission mission)
    {
    }

    /// <summary>
    /// Shows the everything-found node sprite with the number label hidden. There is no base
    /// fallback here, so without a 2D sprite nothing changes.
    /// </summary>
    public void SetEverythingFound(Mission mission)
    {
        if(SpriteFor2dNode != null)
        {
            SpriteFor2dNode.spriteName = EverythingFoundForNode;

            if (ChallengeCompleteNumber != null)
            {
                ChallengeCompleteNumber.gameObject.SetActive(false);
            }

            if (Splatter != null)
            {
                Splatter.enabled = true;
            }

            if (Halo != null)
            {
                Halo.enabled = false;
            }

            UISprite nodeLink = null;
            if (NodeLink.Length == 1)
            {
                nodeLink = NodeLink[0];
            }
            else
            {
                for (int i = 0; i < NodeLink.Length; ++i)
                {
                    if (NodeLink[i].name.Contains(Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.currentCharacterName))
                    {
                        nodeLink = NodeLink[i];
                        break;
                    }
                }
            }

            if (nodeLink != null && nodeLink.gameObject.activeInHierarchy)
            {
                nodeLink.spriteName = PathInProgress;
                if (isSubwayLineComplete)
                {
                    nodeLink.spriteName = SubwayLineCompleted;
                }
            }
        }
    }

    /// <summary>
    /// Returns the 2D sprite's world position when one is assigned, otherwise the base position.
    /// </summary>
    public override Vector3 GetPosition()
    {
        if(SpriteFor2dNode != null)
        {
            return SpriteFor2dNode.transform.position;
        }

        return base.GetPosition();
    }

    /// <summary>
    /// Returns true only when every challenge of the node's first mission has a saved star entry of
    /// 3 or more. Example: with three challenges and saved stars {0:3, 1:2}, index 1 holds 2, so
    /// the loop stops with false. A mission with no challenges returns true.
    /// </summary>
    public bool HasCompletedEverything()
    {
        bool HasCompletedEverything= false;

        LevelResultsStats currentStarRating = IPlayerData.LevelResults[node.id];

        bool earnedAllStars = true;
        // Should only have one path
        Mission path = this.node.missionList[0];

        // Check challenges
        for (int i = 0; i < path.challengeList.Count; ++i)
        {
            bool challengeProgressContainsKey = currentStarRating.challengeStars.ContainsKey(i);

            int starsEarned = 0;
            if (challengeProgressContainsKey)
            {
                starsEarned = currentStarRating.challengeStars[i];
            }

            if (!challengeProgressContainsKey || starsEarned < 3)
            {
                earnedAllStars = false;
                break;
            }
        }
        

        HasCompletedEverything = earnedAllStars;

        return HasCompletedEverything;
    }

    /// <summary>
    /// Counts the missions with nonzero progress in CampaignManager and returns true when that
    /// count equals the number of missions. An empty mission list gives 0 == 0, so it returns true.
    /// </summary>
    public bool HasCompletedAllPaths()
    {
        bool HasCompletedAllPaths = false;
        int amountOfPathsCompleted = 0;
        foreach (Mission path in this.node.missionList)
        {
            uint progress = Singleton<CampaignManager>.Instance.campaignProgress.GetMissionProgress(path.name);

            if (progress > 0)
            {
                ++amountOfPathsCompleted;
            }
        }

        if (amountOfPathsCompleted == this.node.missionList.Count)
        {
            HasCompletedAllPaths = true;
        }

        return HasCompletedAllPaths;
    }

    /// <summary>
    /// Returns false when no node is assigned, without looking up saved results.
    /// </summary>
    public bool HasLevelBeenShown()
    {
        if (node != null)
        {
            return IPlayerData.LevelResults[node.id].HasLevelBeenShown();
        }
        return false;
    }

    /// <summary>
    /// Records in the node's saved level result that it has been shown on the map;
    /// HasLevelBeenShown reads this back.
    /// </summary>
    public void LevelHasBeenShownOnMap()
    {
        IPlayerData.LevelResults[node.id].LevelHasBeenShownOnMap();
    }

    /// <summary>
    /// Shows or hides the chosen bar. Every state setter except SetDisabled restyles a bar only
    /// while it is active, so this decides whether they affect it.
    /// </summary>
    public void EnableNodeLink(bool enabled)
    {
        UISprite nodeLink = null;
        if (NodeLink.Length == 1)
        {
            nodeLink = NodeLink[0];
        }
        else
        {
            for (int i = 0; i < NodeLink.Length; ++i)
            {
                if (NodeLink[i].name.Contains(Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.currentCharacterName))
                {
                    nodeLink = NodeLink[i];
                    break;
                }
            }
        }

        if (nodeLink != null)
        {
            nodeLink.gameObject.SetActive(enabled);
        }
    }

    /// <summary>
    /// Resets every bar, not only the current character's, to a Filled sprite with nothing drawn,
    /// ready for GrowNodeLink to fill from 0.
    /// </summary>
    public void SetNodeLinksToZero()
    {
        foreach (UISprite sprite in NodeLink)
        {
            sprite.type = UIBasicSprite.Type.Filled;
            if(sprite != null && sprite.type == UIBasicSprite.Type.Filled)
            {
                sprite.fillAmount = 0.0f;
            }
        }
    }

    /// <summary>
    /// Called by iTween on each update of GrowNodeLink's tween, with values from 0 to 1. Reaching 1
    /// clears the growing flag, so IsNodeLinkGrowing turns false.
    /// </summary>
    public void SetCurrentNodeLinkValue(float val)
    {
        UISprite nodeLink = null;
        if (NodeLink.Length == 1)
        {
            nodeLink = NodeLink[0];
        }
        else
        {
            for (int i = 0; i < NodeLink.Length; ++i)
            {
                if (NodeLink[i].name.Contains(Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.currentCharacterName))
                {
                    nodeLink = NodeLink[i];
                    break;
                }
            }
        }


        if (nodeLink != null)
        {
            nodeLink.fillAmount = val;
            if (val >= 1.0f)
            {
                isGrowingNodeLink = false;
            }
        }
    }

    public bool IsNodeLinkGrowing()
    {
        return isGrowingNodeLink;
    }

    /// <summary>
    /// Starts a one second iTween value tween from 0 to 1 on this object and marks the link as
    /// growing. With no bars it returns early, leaving the flag unchanged.
    /// </summary>
    public void GrowNodeLink()
    {
        if (NodeLink.Length == 0) return;

        Hashtable tweenInfo = new Hashtable();
        tweenInfo.Add("from", 0.0f);
        tweenInfo.Add("to", 1f);
        tweenInfo.Add("time", 1f);
        // iTween sends onupdate by method name to onupdatetarget, so renaming
        // SetCurrentNodeLinkValue also means changing this string.
        tweenInfo.Add("onupdatetarget", gameObject);
        tweenInfo.Add("onupdate", "SetCurrentNodeLinkValue");

        iTween.ValueTo(gameObject, tweenInfo);

        isGrowingNodeLink = true;
    }

    /// <summary>
    /// Remembers the current scale before applying the new one, so TweenNodeSprite can return to
    /// it. Calling this twice before tweening records the already-changed scale.
    /// </summary>
    public void SetNodeSpriteScale(Vector3 scale)
    {
        originalNodeSpriteSize = new Vector3(SpriteFor2dNode.gameObject.transform.localScale.x, SpriteFor2dNode.gameObject.transform.localScale.y, SpriteFor2dNode.gameObject.transform.localScale.z);
        SpriteFor2dNode.gameObject.transform.localScale = scale;
    }

    /// <summary>
    /// Starts an NGUI TweenScale back to the scale stored by SetNodeSpriteScale and hands the tween
    /// to the caller.
    /// </summary>
    public TweenScale TweenNodeSprite(float duration)
    {
        TweenScale tween= TweenScale.Begin(SpriteFor2dNode.gameObject, duration, originalNodeSpriteSize);

        return tween;
    }

    /// <summary>
    /// Only counts from 1 to 8 are shown; 0, negative values and 9 or more clear the label. For
    /// example, 5 shows "5" while 9 shows nothing.
    /// </summary>
    public void SetStarsEarned(int starsEarned)
    {
        if (ChallengeCompleteNumber != null)
        {
            if (starsEarned > 0 && starsEarned < 9)
            {
                ChallengeCompleteNumber.text = starsEarned.ToString();
            }
            else
            {
                ChallengeCompleteNumber.text = string.Empty;
            }
        }
    }
}
