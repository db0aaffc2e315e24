using UnityEngine;

public class UpgradeModule : ModuleContext
{
}
