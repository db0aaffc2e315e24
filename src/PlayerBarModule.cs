using UnityEngine;

public class PlayerBarModule : ModuleContext
{
}
