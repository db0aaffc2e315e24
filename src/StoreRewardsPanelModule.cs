using UnityEngine;

public class StoreRewardsPanelModule : ModuleContext
{
}
