/*
 * Builds and keeps up a character's visual model once the entity's events fire. On reuse, if setup
 * is not yet complete, a fresh "Model" child is created and the definition's prebuilt model is
 * placed under it. The descendants then take this object's layer, and the collider is cached. An
 * equipment-load event only raises a flag; the next Update does the work. It either attaches each
 * wargear model as its own child, or merges the wargear skinned meshes into the existing skinned
 * renderer and builds a texture atlas, and then marks setup complete. A static counter shared by
 * all instances unloads unused assets after every four merges.
 */
using GARLETOR.Data;
using UnityEngine;
using System.Collections.Generic;
using Rules;

using System.Collections;
using TalviNia;

public class CharacterManager : EntityComponent
{
    /// <summary>
    /// The "Model" child made by CreateModelChild; LoadPrebuiltModel and LoadCompositeModel parent
    /// their instances under it, so it must exist before either runs.
    /// </summary>
    private GameObject m_model;
    public GameObject Model { get { return m_model; } }

    private UnityEngine.Collider m_collider;
    /// <summary>
    /// COMPOSITE_NONE makes Update attach wargear as separate children; BuildCombinedModel maps
    /// BY_SOURCE_MATERIALS and BY_UNIQUE_SOURCE_MATERIALS to their merge modes, and any other value
    /// to NoSubmeshes.
    /// </summary>
    private CombineMeshMode m_combineMeshMode;
    public CombineMeshMode CombineMesh { get { return m_combineMeshMode; } set { m_combineMeshMode = value; } }

    /// <summary>
    /// Set to true by Update after the first equipment-driven build; nothing in this class sets it
    /// back to false, so a reuse after setup skips the base model rebuild.
    /// </summary>
    private bool m_setupComplete;
    public bool SetupComplete { get { return m_setupComplete; } }
    /// <summary>
    /// Raised by entityEvent_OnEquipmentLoad and cleared on reuse; Update only builds while this is
    /// set and setup is incomplete.
    /// </summary>
    private bool m_readyToCombineModel;

    public static string ModelComponentName = "Model";
    /// <summary>
    /// Static, so it counts merges across every character; Update resets it and unloads unused
    /// assets once it reaches 4.
    /// </summary>
    private static int m_doCombineModelCount = 0;

    /// <summary>
    /// Bone name to GameObject, filled by FindBoneGameObject; only found bones are stored.
    /// </summary>
    public Dictionary<string, GameObject> m_boneCache = new Dictionary<string, GameObject>();

    /// <summary>
    /// Merge target: the first object, searched depth-first from this transform, that has a
    /// SkinnedMeshRenderer; only BuildCombinedModel assigns it, so it stays null in COMPOSITE_NONE
    /// mode.
    /// </summary>
    private GameObject m_renderObject;
    
    

    #region Entity Events

    /// <summary>
    /// The base call enables the component so Update starts running; this override also listens for
    /// equipment loads.
    /// </summary>
    protected override void entityEvent_OnInitialize(Hashtable data)
    {
        base.entityEvent_OnInitialize(data);
        m_entityController.OnEquipmentLoad += new EntityController.EntityEventHandler(entityEvent_OnEquipmentLoad);
    }

    protected override void entityEvent_OnRecycle(Hashtable data)
    {
    }


    /// <summary>
    /// Looks up the Collider on this GameObject only while none is cached; GetCenterPoint reads the
    /// cached value.
    /// </summary>
    void AttachCollider()
    {
        if (m_collider == null)
        {
            m_collider = GetComponent<UnityEngine.Collider>();
        }
    }

    /// <summary>
    /// Only the first object found depth-first, this one included, that carries a
    /// SkinnedMeshRenderer changes layer; other children keep theirs.
    /// </summary>
    public void SetRenderObjectLayer(int layer)
    {
        GameObject go = FindChildWithComponent<SkinnedMeshRenderer>(transform);
        if(go != null)
        {
            go.layer = layer;
        }
    }

    /// <summary>
    /// Coroutine, so it needs StartCoroutine; it finishes at once if no skinned renderer is found.
    /// It restores oldLayer rather than the layer the object had before.
    /// </summary>
    public IEnumerator SetAndRevertObjectLayer(int oldLayer, int newLayer, float time)
    {
        GameObject go = FindChildWithComponent<SkinnedMeshRenderer>(transform);
        if (go != null)
        {
            go.layer = newLayer;
            yield return new WaitForSeconds(time); 
            // The object may be destroyed during the wait; Unity's null check then skips the
            // restore.
            if(go != null)
                go.layer = oldLayer;
        }
    }

    protected override void entityEvent_OnReuse(Hashtable data)
    {
        // Cleared so an equipment-load flag from before this reuse cannot trigger a build before
        // the new equipment has loaded.
        m_readyToCombineModel = false;

        if (!m_setupComplete)
        {
            BuildBaseCharacterModel();

            // Without mesh combining, equipment models are attached as separate children by Update
            // once equipment loads.
        }
    }

    public void CreateModelChild()
    {
        if (m_model != null)
        {
            // Destroy is deferred to the end of the frame, so the old and new "Model" children
            // briefly exist side by side.
            Destroy(m_model);
        }

        m_model = new GameObject();
        // World pose is set before parenting, and the parent setter keeps world pose, so the child
        // ends with zero local position and the parent's rotation.
        m_model.transform.position = transform.position;
        m_model.transform.rotation = transform.rotation;
        m_model.transform.parent = transform;
        m_model.name = ModelComponentName;

    }

    public void BuildBaseCharacterModel()
    {
        // The child must exist first because LoadPrebuiltModel parents the instance under m_model.
        CreateModelChild(); 

        LoadPrebuiltModel();

        //Hack to apply the layer of the CharacterManager to the children recursively. 
        int myLayer = gameObject.layer;
        // Runs after instantiation so the new prebuilt model gets this layer too; the true
        // argument includes inactive children.
        foreach (Transform t in gameObject.GetComponentsInChildren<Transform>(true))
        {
            t.gameObject.layer = myLayer;
        }

        AttachCollider();
    }

    private void entityEvent_OnEquipmentLoad(Hashtable data)
    {
        // Loads that arrive after setup are ignored; the flag is consumed by Update on the next
        // frame.
        if (!m_setupComplete)
        {
            m_readyToCombineModel = true;
        }
    }

    void Update()
    {
        // This branch runs once per setup; afterwards the else branch watches the merged result.
        if (!m_setupComplete && m_readyToCombineModel)
        {
            if (CombineMesh == CombineMeshMode.COMPOSITE_NONE)
            {
                LoadCompositeModel();
            }
            else
            {
                BuildCombinedModel();
            }

            m_setupComplete = true;
        }
        else
        {
            // Only acts once BuildCombinedModel has set m_renderObject; if the material's main
            // texture is a RenderTexture that reports not created, the merge and atlas are
            // rebuilt.
            if (m_renderObject != null && m_renderObject.renderer != null)
            {
                Material mat = m_renderObject.renderer.sharedMaterial;
                if (mat != null)
                {
                    RenderTexture rt = mat.mainTexture as RenderTexture;

                    if (rt != null && !rt.IsCreated())
                    {
                        BuildCombinedModel();
                    }
                }
            }
        }


        // Checked every frame by every instance; whichever instance first sees four merges, in any
        // characters, resets the count and runs one unload.
        if (m_doCombineModelCount >= 4)
        {
            m_doCombineModelCount = 0;
            Resources.UnloadUnusedAssets();
        }
        

    }

    public void LoadPrebuiltModel()
    {
        // An empty model name leaves the "Model" child with no prebuilt mesh.
        string modelName = m_objectDefinition.model;

        if (string.IsNullOrEmpty(modelName))
        {
            return;
        }

        //Load the model.  
        UnityEngine.Object modelObject = Singleton<AssetManager>.Instance.GetAsset(modelName, "Models/");
        if (modelObject != null)
        {
            //Instantiate it and attach it to the character model
            GameObject modelInstance = Instantiate(modelObject) as GameObject;
            modelInstance.transform.position = transform.position;
            modelInstance.transform.rotation = transform.rotation;
            modelInstance.transform.parent = m_model.transform;

        }
    }

    /// <summary>
    /// For each equipped item name, looks up its Wargear. For each ModelData whose conditions pass,
    /// it instantiates the model under m_model at zero local position. It then puts the optional
    /// texture on every material of the first Renderer found in that instance.
    /// </summary>
    public void LoadCompositeModel()
    {
        WargearManager wgm = GetComponent<WargearManager>();

        if ((wgm != null) && (wgm.EquipmentModule != null))
        {
            string[] equipmentList = wgm.EquipmentModule.GetEquipmentList();

            foreach (string equipment in equipmentList)
            {
                //Get the wargear from the wargear name
                Wargear wargear = RulesManager.Instance().GetByName<Wargear>(equipment, true);

                if (wargear != null)
                {
                    foreach (ModelData modelData in wargear.modelDataList)
                    {
                        //Get the EquipmentSlot/ModelName from the wargear
						//Check for anything that will prevent this model from being used. 

						Conditional c = modelData.conditions;

						// Conditions are evaluated with this gameObject in both object arguments;
						// a false result skips this model entirely, so no instance is created.
						if (!c.Evaluate("modelData", gameObject, gameObject) )
						{
							continue;
						}

                        //Load the model.  
                        UnityEngine.Object modelObject = Singleton<AssetManager>.Instance.GetAsset(modelData.model, "Models/Wargear/");
                        if (modelObject == null)
                        {
                            continue;
                        }

                        //Instantiate it and attach it to the character model
                        GameObject modelInstance = Instantiate(modelObject) as GameObject;
                        // Parented before rotation and localPosition are set, so the instance sits
                        // at the model's origin facing the model's way.
                        modelInstance.transform.parent = m_model.transform;
                        modelInstance.transform.rotation = m_model.transform.rotation;
                        modelInstance.transform.localPosition = Vector3.zero;

                        if (string.IsNullOrEmpty(modelData.texture))
                        {
                            continue;
                        }

                        //Get the texture and apply it to the model.
                        Texture modelTexture = Singleton<AssetManager>.Instance.GetAsset(modelData.texture, "Textures/Wargear/") as Texture;
                        if (modelTexture != null)
                        {
                            Renderer r = modelInstance.GetComponentInChildren<Renderer>();
                            if (r != null)
                            {
                                // Renderer.materials returns per-renderer material copies, so the
                                // texture change does not reach other objects sharing the source
                                // material.
                                foreach (Material material in r.materials)
                                {
                                    material.mainTexture = modelTexture;
                                }
                            }

                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// Depth-first pre-order search: the given node is checked before its children, and the first
    /// match in child order is returned; null when nothing has T.
    /// </summary>
    GameObject FindChildWithComponent<T>(Transform ThisGObj) where T : Component
    {
        if (ThisGObj.GetComponent<T>() != null)
        {
            return ThisGObj.gameObject;
        }
        foreach (Transform childGObj in ThisGObj)
        {
            GameObject res =FindChildWithComponent<T>(childGObj);
            if (res != null)
            {
                return res;
            }
        }
        return null;
    }

    /// <summary>
    /// Pairs a skinned renderer with a Texture2D. CompareTo sorts by width plus height ascending:
    /// 512x256 (768) against 256x256 (512) gives 256, so the larger texture sorts later. Both
    /// textures must be non-null.
    /// </summary>
    public class TextureSMRHelper : System.IComparable<TextureSMRHelper>
    {
        public Texture2D t;
        public SkinnedMeshRenderer smr;

        public TextureSMRHelper(SkinnedMeshRenderer a, Texture2D b)
        {
            smr = a;
            t = b;
        }

        public int CompareTo(TextureSMRHelper other)
        {
            return t.width + t.height - (other.t.width + other.t.height);
        }
    }

    /// <summary>
    /// Needs a WargearManager and a skinned renderer under this transform that has a parent. It
    /// instantiates each allowed wargear model, collecting its skinned renderer and the atlas
    /// layout for its first slot. It then merges them into m_renderObject, builds an atlas,
    /// destroys the temporary instances, unloads the wargear asset paths and counts the merge.
    /// </summary>
    public void BuildCombinedModel()
    {
        WargearManager wgm = GetComponent<WargearManager>();

        if(wgm == null)
        {
            return;
        }

        m_renderObject = FindChildWithComponent<SkinnedMeshRenderer>(transform);
        Transform parent = m_renderObject != null ? m_renderObject.transform.parent : null;

        if (m_renderObject == null)
        {
            return;
        }

        // When the skinned renderer is on this root object itself, it has no parent and nothing is
        // built.
        if (parent == null)
        {
            return;
        }


        List<SkinnedMeshRenderer> smrs = new List<SkinnedMeshRenderer>();
        List<GameObject> toBeDeleted = new List<GameObject>();
        List<EquipmentAtlasLayout> layout = new List<EquipmentAtlasLayout>();

        string[] equipmentList = wgm.EquipmentModule.GetEquipmentList();

        foreach (string equipment in equipmentList)
        {
            //Get the wargear from the wargear name
            Wargear wargear = RulesManager.Instance().GetByName<Wargear>(equipment, true);

            if (wargear != null)
            {
                foreach (ModelData modelData in wargear.modelDataList)
                {
                    //Get the EquipmentSlot/ModelName from the wargear
                    //Check for anything that will prevent this model from being used. 

                    Conditional c = modelData.conditions;

                    if (!c.Evaluate("modelData", gameObject, gameObject))
                    {
                        continue;
                    }


                    if (string.IsNullOrEmpty(modelData.model))
                    {
                        continue;
                    }

                    //Load the model.  
                    UnityEngine.Object modelObject = Singleton<AssetManager>.Instance.GetAsset(modelData.model, "Models/Wargear/");
                    if (modelObject == null)
                    {
                        continue;
                    }


                    // The layout is picked by matching the wargear's first slot against the
                    // definition's layouts, taking the first match. It is added before knowing
                    // whether the model has a skinned renderer, so a model without one, or a slot
                    // without a layout, makes the two list counts differ.
                    foreach (var k in m_objectDefinition.EquipmentAtlasLayouts)
                    {
                        if (k.equipmentSlot.Equals(wargear.slots[0].slot))
                        {
                            layout.Add(k);
                            break;
                        }
                    }

                    //Instantiate it
                    GameObject modelInstance = Instantiate(modelObject) as GameObject;
                    // These instances are not parented; the ones with a skinned renderer are
                    // recorded both for merging and for destruction after the merge.
                    SkinnedMeshRenderer smr = modelInstance.GetComponentInChildren<SkinnedMeshRenderer>();

                    if (smr != null)
                    {
                        smrs.Add(smr);
                         toBeDeleted.Add(modelInstance);
                     }


                    // The texture is set on the instance's materials before the renderers are
                    // handed to the merge and atlas calls.
                    if (string.IsNullOrEmpty(modelData.texture))
                    {
                        continue;
                    }

                    //Get the texture and apply it to the model.
                    Texture modelTexture = Singleton<AssetManager>.Instance.GetAsset(modelData.texture, "Textures/Wargear/") as Texture;
                    if (modelTexture != null)
                    {
                        Renderer renderer = modelInstance.GetComponentInChildren<Renderer>();
                        if (renderer != null)
                        {
                            foreach (Material material in renderer.materials)
                            {
                                material.mainTexture = modelTexture;
                            }
                        }

                    }
                }
            }
        }
        try
        {
            // Each mesh needs a layout at the same index; on any mismatch nothing is merged and
            // the instances are destroyed.
            if (smrs.Count != layout.Count)
            {
                foreach (GameObject o in toBeDeleted)
                {
                    Destroy(o);
                }
                return;
            }

            //Combine
            if (m_renderObject != null && smrs.Count > 0)
            {
                SkinMeshCombineUtility.MergeMode ModeOfMerge = SkinMeshCombineUtility.MergeMode.NoSubmeshes;
                if (CombineMesh == CombineMeshMode.BY_SOURCE_MATERIALS)
                {
                    ModeOfMerge = SkinMeshCombineUtility.MergeMode.SubmeshesPerInstance;
                }
                else if (CombineMesh == CombineMeshMode.BY_UNIQUE_SOURCE_MATERIALS)
                {
                    ModeOfMerge = SkinMeshCombineUtility.MergeMode.SubmeshPerMaterial;
                }
                // Merges the collected renderers using this transform, the render object's parent
                // and the chosen mode; the result is read back from m_renderObject's own
                // SkinnedMeshRenderer.
                CombineMeshesAndTextures.DoCombineSkinnedMeshes(smrs.ToArray(), transform, parent, m_renderObject, ModeOfMerge); 

         

                SkinnedMeshRenderer smrX = m_renderObject.GetComponent<SkinnedMeshRenderer>();
                int textureSize = m_objectDefinition.equipmentTextureAtlasSize;
                if (Singleton<DeviceQualityManager>.Exists)
                {
                    int charScale = Singleton<DeviceQualityManager>.Instance.CharacterAtlasScaleFactor();
                    // Integer division: a 2048 atlas size with a scale factor of 2 gives 1024.
                    textureSize /= charScale; 
                }
                Texture atlasTexture = CombineMeshesAndTextures.GenerateTextureAtlas(smrX, smrs.ToArray(), layout.ToArray(), textureSize, false);

                // Temporary instances are destroyed only after the atlas call has received their
                // renderers.
                foreach (GameObject o in toBeDeleted)
                {
                    Destroy(o);
                }
                Singleton<AssetManager>.Instance.UnloadByPath("Models/Wargear/");
                Singleton<AssetManager>.Instance.UnloadByPath("Textures/Wargear/");
                m_doCombineModelCount++; 
            }
        }
        catch (System.Exception)
        {
        }

        
    }

    #endregion

    /// <summary>
    /// Offsets the position along the character's up axis: half the height for a
    /// CharacterController or capsule (height 2 gives 1 unit), half the radius for a sphere. Any
    /// other collider, or none cached yet, returns the plain position.
    /// </summary>
    public Vector3 GetCenterPoint()
    {
        Vector3 point = transform.position;

        if (m_collider != null)
        {
            if (m_collider is CharacterController)
            {
                point += transform.up * (m_collider as CharacterController).height * .5f;
            }
            else if (m_collider is UnityEngine.CapsuleCollider)
            {
                point += transform.up * (m_collider as UnityEngine.CapsuleCollider).height * .5f;
            }
            else if (m_collider is UnityEngine.SphereCollider)
            {
                point += transform.up * (m_collider as UnityEngine.SphereCollider).radius * .5f;
            }
        }

        return point;

    }



    //Function that searches for given bone name recursively from given parent object.
    GameObject FindChildRecursively(GameObject parentGo, string childName)
    {
        // Checks each child's name before descending into it, so a shallower match in an earlier
        // branch wins; the starting object itself is never compared, and names must match exactly.
        for (int i = 0; i < parentGo.transform.childCount; i++)
        {
            Transform XChild = parentGo.transform.GetChild(i);
            if (XChild.gameObject.name.Equals(childName))
            {
                return XChild.gameObject;
            }

            GameObject go = FindChildRecursively(XChild.gameObject, childName);
            if (go != null)
                return go;
        }
        return null;
    }

    /// <summary>
    /// Only successful lookups are cached, so a missing bone is searched for again on every call.
    /// </summary>
    public GameObject FindBoneGameObject(string boneName)
    {
        if (!m_boneCache.ContainsKey(boneName))
        {
            GameObject go = FindChildRecursively(gameObject, boneName);
            if (go != null)
            {
                m_boneCache.Add(boneName, go);
            }
            else
            {
                return null;
            }
        }

        return m_boneCache[boneName];
    }
}
