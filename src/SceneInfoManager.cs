/*
 * Holds the scene catalogue read from Data/sceneInfoData.xml and answers lookups by level name.
 * Initialize must run before Find or Dump, which read sceneInfoData without a check. If reading
 * throws, the exception is swallowed and sceneInfoData keeps its previous value.
 */
using Rules;
using System.Text;
using UnityEngine;

/// <summary>
/// Scenel Info Manager
/// </summary>
public class SceneInfoManager : Singleton<SceneInfoManager>
{
    /// <summary>
    /// sceneInfoData
    /// </summary>
    public sceneInfoData sceneInfoData;

    /// <summary>
    /// Initialize
    /// </summary>
    public void Initialize()
    {
        LoadSceneData();
    }

    /// <summary>
    /// Load scene data from XML
    /// </summary>
    public void LoadSceneData()
    {
        try
        {
            string filename = sceneInfoData.SCENE_CHARACTER_FILENAME;

            sceneInfoData = XMLReader.ReadXmlFile<sceneInfoData>("Data/" + filename);
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Find the scene given level name
    /// </summary>
    /// <param name="levelName"></param>
    /// <returns></returns>
    public SceneInfo Find(string levelName)
    {
        // Linear search that returns the first entry whose name matches exactly and
        // case-sensitively, or null when none matches.
        foreach (SceneInfo s in sceneInfoData.sceneList)
        {
            if (s.name.Equals(levelName))
            {
                return s;
            }
        }

        return null;
    }

    /// <summary>
    /// Dump
    /// </summary>
    public void Dump()
    {
        // Builds one line per scene, followed by indented lines for each character and collectable
        // with its numberInLevel in brackets.
        StringBuilder str = new StringBuilder();
        foreach (SceneInfo scene in sceneInfoData.sceneList)
        {
            str.AppendLine(scene.name);

            foreach (CharacterStats character in scene.characterList.characterList)
            {
                str.AppendLine("    " + character.name + " (" + character.numberInLevel + ")");
            }

            foreach (CollectableInfo collectableInfo in scene.collectableList.collectables)
            {
                str.AppendLine("    " + collectableInfo.name + " (" + collectableInfo.numberInLevel + ")");
            }
        }
    }	
}
