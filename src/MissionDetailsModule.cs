using UnityEngine;

public class MissionDetailsModule : ModuleContext
{
}
