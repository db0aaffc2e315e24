using UnityEngine;

public class CharacterToggleModule : ModuleContext
{
}
