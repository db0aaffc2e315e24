using UnityEngine;

public class ScrollViewModule : ModuleContext
{
}
