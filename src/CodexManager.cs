using UnityEngine;

public class CodexManager : Singleton<CodexManager>
{
}
