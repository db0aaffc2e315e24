using UnityEngine;

public class BuySellModule : ModuleContext
{
}
