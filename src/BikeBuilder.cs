/*
 * Instantiates a bike prefab under this object and, unless noRider is set, a rider prefab parented
 * to the bike's first child, both taken from a RiderScriptableObject loaded from the rider asset
 * bundle or from Resources. Init builds at once. The Change overloads stop any pending change,
 * destroy the children, clear the animators, wait one yield inside a tracked coroutine, then call
 * Init and an optional callback. BuildBike swaps each material for its player or opponent variant,
 * then fills in textures from the rider data. The hand IK targets found on the bike's handle are
 * later passed to the rider's IK solver by the SetRiderIk methods, so those need a rider build.
 */
using UnityEngine;
using AssetBundles;
using System;
using System.Collections;

/// <summary>
/// Builds the rider (with bike), constructs the bike and assign the rider
/// </summary>
public class BikeBuilder : MonoBehaviour
{
    /// <summary>
    /// BuildBike gives the spawned bike this local position, replacing the prefab's own placement.
    /// </summary>
    public Vector3 childOffset = new Vector3(0, .324f, 0);

    private RiderScriptableObject rider;
    private RiderIkSolver riderIkSolver;

    private Animator animatorBike, animatorRider;
    private Transform riderHandRik, riderHandLik;

    /// <summary>
    /// Holds the last coroutine started by ChangeCoroutineStart, so a later Change or the
    /// name-based Init can stop it before it rebuilds.
    /// </summary>
    private IEnumerator changeCoroutine;

    /// <summary>
    /// Chooses in SwitchMaterials whether materials are swapped to or from their opponent variant.
    /// </summary>
    [SerializeField]
    private PlayerType type;

    /// <summary>
    /// Suffix that marks opponent materials. It is removed or appended to find the counterpart
    /// material, and stripped before texture names are parsed.
    /// </summary>
    private string matOpponentId = "_opp";

    private enum PlayerType
    {
        Player, Opponent
    }

    public RiderScriptableObject Rider { get { return rider; } }
    public Animator AnimatorBike { get { return animatorBike; } }
    public Animator AnimatorRider { get { return animatorRider; } }

    /// <summary>
    /// In tutorial mode the name is ignored. Otherwise "RiderData_" + name is loaded from the rider
    /// bundle, so "x" becomes "RiderData_x". A failed lookup logs an error and falls back to the
    /// tutorial rider.
    /// </summary>
    public void Init(string riderName, bool noRider = false)
    {
        // Stopping a pending change keeps a queued _Change from rebuilding over this build one
        // yield later.
        ChangeCoroutineStop();

        if (TutorialManager.Tutorial)
        {
            InitTutorial();
        }
        else
        {
            string targetAsset = "RiderData_" + riderName;
            rider = AssetBundleManager.GetAsset<RiderScriptableObject>(AssetBundleManager.BundleRiderData, targetAsset, true);
            if (rider != null)
            {
                BuildBike(rider, noRider);
            }
            else
            {
                Debug.LogError("[BIKE BUILDER] Rider named '" + riderName + "' could not be found.");

                //Leave default tutorial
                InitTutorial();
            }
        }
    }

    public void InitTutorial()
    {
        // noRider is left at its default here, so the tutorial build includes a rider even when
        // the caller asked for none.
        BuildBike(Resources.Load<RiderScriptableObject>("RiderData_m_tutorial"));
    }

    public void Change(string riderName, bool noRider = false)
    {
        ChangeCoroutineStop();
        // Clears the children at once, so the old bike vanishes as soon as Change is called rather
        // than after the yield.
        DestroyChilds();
        ChangeCoroutineStart(_Change(riderName, null, noRider));
    }

    public void Change(string riderName, Action callback, bool noRider = false)
    {
        ChangeCoroutineStop();
        DestroyChilds();
        ChangeCoroutineStart(_Change(riderName, callback, noRider));
    }

    /// <summary>
    /// Destroys the children again, then yields before building. BuildBike finds the new bike by
    /// name under this transform, so a deferred-destroyed child with the same name could otherwise
    /// be picked.
    /// </summary>
    private IEnumerator _Change(string riderName, Action callback, bool noRider)
    {
        DestroyChilds();
        // While the yield is pending, callers see null animators instead of ones belonging to
        // destroyed objects.
        animatorBike = animatorRider = null;

        yield return CoroutineOptimization.WaitEndFrame;

        Init(riderName, noRider);

        // The callback runs after Init returns, even if the build only logged an error.
        if (callback != null) callback();
    }

    /// <summary>
    /// Removes the whole build without starting a new one; a pending change coroutine keeps
    /// running.
    /// </summary>
    public void Clear()
    {
        DestroyChilds();
        animatorBike = animatorRider = null;
    }

    /// <summary>
    /// Unlike the name-based overload, this does not stop a pending change. A null rider only logs
    /// and builds nothing, unless tutorial mode is on.
    /// </summary>
    public void Init(RiderScriptableObject rider, bool noRider = false)
    {
        if (TutorialManager.Tutorial)
        {
            InitTutorial();
        }
        else if (rider != null)
        {
            BuildBike(rider, noRider);
        }
        else
        {
            Debug.LogError("[BIKE BUILDER] Rider was null.");
        }
    }

    public void Change(RiderScriptableObject rider, bool noRider = false)
    {
        ChangeCoroutineStop();
        DestroyChilds();
        ChangeCoroutineStart(_Change(rider, null, noRider));
    }

    public void Change(RiderScriptableObject rider, Action callback, bool noRider = false)
    {
        ChangeCoroutineStop();
        DestroyChilds();
        ChangeCoroutineStart(_Change(rider, callback, noRider));
    }

    /// <summary>
    /// Same sequence as the name-based _Change, but with the rider asset passed directly.
    /// </summary>
    private IEnumerator _Change(RiderScriptableObject rider, Action callback, bool noRider)
    {
        DestroyChilds();
        animatorBike = animatorRider = null;

        yield return CoroutineOptimization.WaitEndFrame;

        Init(rider, noRider);

        if (callback != null) callback();
    }

    private void ChangeCoroutineStop()
    {
        if(changeCoroutine != null) StopCoroutine(changeCoroutine);
    }

    private void ChangeCoroutineStart(IEnumerator enumerator)
    {
        changeCoroutine = enumerator;
        StartCoroutine(changeCoroutine);
    }

    /// <summary>
    /// Both animators get the same random variation, so bike and rider play matching endings. Both
    /// animators must be set, which means the build included a rider.
    /// </summary>
    public void TriggerEndStageAnim(bool victory)
    {
        // The int overload excludes the maximum, so the value is 0 or 1.
        int animationVariation = UnityEngine.Random.Range(0, 2);

        AnimatorBike.SetFloat("endingVariation", animationVariation);
        AnimatorRider.SetFloat("endingVariation", animationVariation);

        AnimatorBike.SetTrigger("raceEnd");
        AnimatorRider.SetTrigger("raceEnd");

        AnimatorBike.SetBool("victory", victory);
        AnimatorRider.SetBool("victory", victory);
    }

    private void BuildBike(RiderScriptableObject rider, bool noRider = false)
    {
        // The "null" text only feeds the log messages below.
        string bikeName = rider.bike != null ? rider.bike.name : "null";
        if (!noRider) Debug.Log("[BIKE BUILDER] Building rider from '" + rider.name + "' with bike '" + bikeName + "'.");
        else Debug.Log("[BIKE BUILDER] Building bike from '" + rider.name + "' named '" + bikeName + "'.");

        // Missing bike data aborts before anything is instantiated, leaving the animators and IK
        // targets as they were.
        if (rider.bike == null || rider.bike.prefab == null)
        {
            Debug.LogError("[BIKE BUILDER] Bike prefab could not be found, either the bike ScriptableObject is null or the bike prefab is null. Check the RiderScriptableObject '" + rider.name + "' or update the platform assetbundles.");
            return;
        }

        GameObject bike = UtilClass.InstantiateAsChild(rider.bike.prefab, transform, default(Vector3), default(Quaternion), false);
        bike.transform.localPosition = childOffset;
        // Replaces Unity's clone suffix; "Bike(Clone)" with rider "m_a" becomes "Bike-m_a". The
        // rider parenting later finds the bike by this name.
        bike.name = bike.name.Replace("(Clone)", "-" + rider.name);
        SkinnedMeshRenderer bikeSMR = bike.GetComponent<SkinnedMeshRenderer>();

        // Materials are swapped before textures so the textures land on the variant actually used.
        // The textures are written into shared materials, so other renderers using the same
        // material see them too.
        SwitchMaterials(new Renderer[] { bikeSMR });
        for (int i = 0; i < bikeSMR.sharedMaterials.Length; i++) SetBikeMat(rider, bikeSMR.sharedMaterials[i]);

        animatorBike = bike.GetComponent<Animator>();

        // The handle bone must sit under the bike's first child; a bike prefab with no children
        // makes GetChild throw.
        Transform bikeBONEHANDLE = bike.transform.GetChild(0).Find("BONE_HANDLE");

        if (bikeBONEHANDLE)
        {
            riderHandRik = bikeBONEHANDLE.Find("IkTargetR");
            riderHandLik = bikeBONEHANDLE.Find("IkTargetL");
        } else {
            Debug.LogError("[BIKE BUILDER] Bike '" + rider.bike.prefab.name + "' hierarchy was not the one expected, check the hierarchy to match the one expected.");
        }

        if (!riderHandRik || !riderHandLik)
        {
            Debug.LogError("[BIKE BUILDER] Rider hand ik targets not found on bike '" + rider.bike.prefab.name + "':" +
                "\nthey must be child of the handle GameObject (BONE_HANDLE) and named 'IkTargetR' & 'IkTargetL'.");
        }

        // A bike-only build stops here, leaving animatorRider and riderIkSolver unchanged.
        if (noRider)
        {
            return;
        }

        if (rider.riderPrefab == null)
        {
            Debug.LogError("[BIKE BUILDER] Rider prefab could not be found, either the bike ScriptableObject is null or the bike prefab is null. Check the RiderScriptableObject '" + rider.name + "' or update the platform assetbundles.");
            return;
        }

        // The rider goes under the bike's first child, the same parent the handle bone is searched
        // under.
        GameObject riderGO = UtilClass.InstantiateAsChild(rider.riderPrefab, base.transform.Find(bike.name).GetChild(0), default(Vector3), default(Quaternion), false);

        animatorRider = riderGO.GetComponent<Animator>();
        riderIkSolver = riderGO.GetComponent<RiderIkSolver>();
        RiderMaterials ridersMat = riderGO.GetComponent<RiderMaterials>();

        // The neckbrace accessory is shown only if the rider data has a "neckbrace" mesh. When it
        // is hidden, its mesh is not assigned, which avoids the missing-mesh error.
        bool hasNeckBrace = rider.riderPartsFbx.HasMesh("neckbrace");

        for (int i = 0; i < ridersMat.accessories.Count; i++)
        {
            if (ridersMat.accessories[i].name.Contains("neckbrace"))
            {
                ridersMat.accessories[i].gameObject.SetActive(hasNeckBrace);

                if (!hasNeckBrace)
                    continue;
            }
            SetAccessoryMesh(rider, ridersMat.accessories[i]);
        }

        // Textures are applied only to renderers whose own object is active, so hidden accessories
        // are skipped.
        SwitchMaterials(ridersMat.renderers.ToArray());
        for (int i = 0; i < ridersMat.renderers.Count; i++)
            for (int j = 0; j < ridersMat.renderers[i].sharedMaterials.Length; j++)
                if (ridersMat.renderers[i].gameObject.activeSelf)
                    SetRiderMat(rider, ridersMat.renderers[i].sharedMaterials[j]);
    }

    /// <summary>
    /// Destroy every childs
    /// </summary>
    private void DestroyChilds()
    {
        // Every child is destroyed, including any not created by BuildBike.
        for (int i = this.transform.childCount - 1; i >= 0; i--)
            Destroy(transform.GetChild(i).gameObject);
    }

    private void SetAccessoryMesh(RiderScriptableObject rider, MeshFilter mesh)
    {
        // The lower-cased object name is the key into the rider's mesh set.
        string meshName = mesh.name.ToLower();
        if (rider.riderPartsFbx.HasMesh(meshName))
        {
            mesh.mesh = rider.riderPartsFbx.GetMesh(meshName);
        } else {
            Debug.LogError("[BIKE BUILDER] RiderScriptableObject '" + rider.name + "' does not have a '" + meshName + "' mesh assigned.");
        }
    }
    private void SetBikeMat(RiderScriptableObject rider, Material mat)
    {
        // For "M_Mec_opp", removing the suffix gives "M_Mec", splitting gives "Mec", lower-casing
        // gives "mec", which is mapped to "chassis". The name needs an underscore after the suffix
        // is removed, or the [1] index throws.
        string cleanName = mat.name.Replace(matOpponentId, string.Empty).Split('_')[1].ToLower();
        if (cleanName == "mec")
            cleanName = "chassis";

        // For each slot (_d, _l, _n), the rider's own bike texture wins; otherwise the bike's
        // default texture is used.
        ChangeSingleMaterial(mat,
            rider.bikeTextures.HasTexture(cleanName + "_d") ? rider.bikeTextures.GetTexture(cleanName + "_d") : rider.bike.textures.GetTexture(cleanName + "_d"),
            rider.bikeTextures.HasTexture(cleanName + "_l") ? rider.bikeTextures.GetTexture(cleanName + "_l") : rider.bike.textures.GetTexture(cleanName + "_l"),
            rider.bikeTextures.HasTexture(cleanName + "_n") ? rider.bikeTextures.GetTexture(cleanName + "_n") : rider.bike.textures.GetTexture(cleanName + "_n"));
    }

    private void SetRiderMat(RiderScriptableObject rider, Material mat)
    {
        // Same parsing as SetBikeMat but without lower-casing. The diffuse texture is always
        // requested; the normal map only when present.
        string cleanName = mat.name.Replace(matOpponentId, string.Empty).Split('_')[1];

        ChangeMobileMaterial(mat, rider.riderTextures.GetTexture(cleanName + "_d"), rider.riderTextures.HasTexture(cleanName + "_n") ? rider.riderTextures.GetTexture(cleanName + "_n") : null);
    }

    private void ChangeSingleMaterial(Material matToChange, Texture d, Texture l, Texture n)
    {
        // The _l texture goes to the metallic-gloss slot and _n to the bump map; a null argument
        // clears that slot.
        matToChange.mainTexture = d;
        matToChange.SetTexture("_BumpMap", n);
        matToChange.SetTexture("_MetallicGlossMap", l);
    }

    private void ChangeMobileMaterial(Material matToChange, Texture d, Texture n)
    {
        // Null textures are skipped, so the prefab's own textures stay in place.
        if (d != null)
            matToChange.mainTexture = d;
        if (n != null)
            matToChange.SetTexture("_BumpMap", n);
    }

    /// <summary>
    /// Change materials prefab atlas for the one in the assetbundle
    /// </summary>
    private void SwitchMaterials(Renderer[] mr)
    {
        // Works on a new array that is assigned back whole, because Renderer.sharedMaterials
        // returns a copy.
        for (int i = 0; i < mr.Length; i++)
        {
            Material[] mats = new Material[mr[i].sharedMaterials.Length];

            for (int j = 0; j < mr[i].sharedMaterials.Length; j++)
            {
                // Player turns "X_opp" into bundle material "X"; Opponent turns "X" into "X_opp".
                // Materials already of the right kind are kept.
                switch (type)
                {
                    case PlayerType.Player:
                        if (mr[i].sharedMaterials[j].name.Contains(matOpponentId))
                        {
                            mats[j] = AssetBundleManager.GetAsset<Material>(AssetBundleManager.BundleRiderData, mr[i].sharedMaterials[j].name.Replace(matOpponentId, string.Empty), true);
                        }
                        else
                        {
                            mats[j] = mr[i].sharedMaterials[j];
                        }
                        break;

                    case PlayerType.Opponent:
                        if (!mr[i].sharedMaterials[j].name.Contains(matOpponentId))
                        {
                            mats[j] = AssetBundleManager.GetAsset<Material>(AssetBundleManager.BundleRiderData, mr[i].sharedMaterials[j].name + matOpponentId, true);
                        }
                        else
                        {
                            mats[j] = mr[i].sharedMaterials[j];
                        }
                        break;
                }
            }

            mr[i].sharedMaterials = mats;
        }
    }

    /// <summary>
    /// Passing false gives the solver a null target, releasing that hand from the handle.
    /// </summary>
    public void SetRiderIkHandR(bool onHandle)
    {
        riderIkSolver.SetTargetHandR(onHandle ? riderHandRik : null);
    }
    public void SetRiderIkHandL(bool onHandle)
    {
        riderIkSolver.SetTargetHandL(onHandle ? riderHandLik : null);
    }
    public void SetRiderIkHands(bool onHandle)
    {
        riderIkSolver.SetTargetHandR(onHandle ? riderHandRik : null);
        riderIkSolver.SetTargetHandL(onHandle ? riderHandLik : null);
    }
}
