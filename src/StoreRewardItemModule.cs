using UnityEngine;

public class StoreRewardItemModule : ModuleContext
{
}
