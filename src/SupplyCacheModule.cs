/*
 * UI module that shows a supply cache and plays its opening. VisualSupplyCacheDetails stores the
 * cache and callback, then sets the label colour, sprites and rarity effect from the cache's tier.
 * OpenSupplyCache, run from the open button, fires the onboarding event and sound, hides the
 * button, and starts a coroutine. The coroutine swaps the closed and opened visuals, waits 1.5
 * seconds, opens the cache and invokes the callback. VisualSupplyCacheDetails must run first,
 * because without a stored cache no coroutine starts and the callback never fires.
 */
using System.Collections;
using System.Collections.Generic;
using Rules;
using UnityEngine;

public class SupplyCacheModule : ModuleContext
{
    public delegate void CacheOpened();
    /// <summary>
    /// Starts as an empty delegate, so invoking it needs no null check even when no callback was
    /// added.
    /// </summary>
    public CacheOpened OnCacheOpened = delegate { };
    
    private SupplyCache currentSupplyCache;

    /////////////////////////////////////////
    //  Visual Supply Cache Details        //
    /////////////////////////////////////////
    public void VisualSupplyCacheDetails(SupplyCache newSupplyCache, CacheOpened cacheOpenedCallback, RarityFrameColors rarityColors)
    {
        // A null cache leaves the visuals and the previously stored cache unchanged. The callback
        // is still replaced and the open button shown.
        if (newSupplyCache != null)
        {
            currentSupplyCache = newSupplyCache;

            // The tier is the enum ordinal, except that mission (0) is drawn as tier 2. For
            // example, rare is 3: colour entry 2, sprites "currencyBundle_cache_03a", "03b" and
            // "03c", and only vfx_rarity_2 active.
            int cacheTypeTierValue = (int)currentSupplyCache.m_CacheType;

            // Mission Supply Caches should have specific labels, sprites, etc
            if ((int)currentSupplyCache.m_CacheType == 0)
            {
                cacheTypeTierValue = 2;
            }

            // Label
            UILabel label = GetLabel("supply_cache_label");
            if (label != null)
            {
                label.text = currentSupplyCache.GetSupplyCacheName();
                // Tiers 1 to 5 map to colour entries 0 to 4.
                label.color = rarityColors.nameColorEntries[cacheTypeTierValue - 1].color;
            }

            // Background Supply Cache Opened Image
            UISprite sprite = GetSprite("supply_cache_opened_image");
            if (sprite != null)
            {
                string openedImageName = "currencyBundle_cache_0" + cacheTypeTierValue + "b";
                // The sprite is switched only if the atlas has that name. Otherwise it keeps
                // whatever sprite it already had.
                if (sprite.atlas.GetSprite(openedImageName) != null)
                {
                    sprite.spriteName = openedImageName;
                }
            }

            // Foreground Supply Cache Closed Image
            sprite = GetSprite("supply_cache_closed_image");
            if (sprite != null)
            {
                string closedImageName = "currencyBundle_cache_0" + cacheTypeTierValue + "a";
                if (sprite.atlas.GetSprite(closedImageName) != null)
                {
                    sprite.spriteName = closedImageName;
                }
            }

            sprite = GetSprite("supply_cache_closedToOpen_image");
            if (sprite != null)
            {
                string closedImageName = "currencyBundle_cache_0" + cacheTypeTierValue + "a";
                if (sprite.atlas.GetSprite(closedImageName) != null)
                {
                    sprite.spriteName = closedImageName;
                }
            }

            sprite = GetSprite("supply_cache_vfx_mask");
            if (sprite != null)
            {
                string popImageName = "currencyBundle_cache_0" + cacheTypeTierValue + "c";
                if (sprite.atlas.GetSprite(popImageName) != null)
                {
                    sprite.spriteName = popImageName;
                }
            }

            // Effect objects are numbered 1 to 5 against the tier, so at most one is enabled and
            // the rest are disabled.
            GameObject vfx_0 = GetElement("vfx_rarity_0", true);
            ShouldVFXbeActive(vfx_0, 1, cacheTypeTierValue);

            GameObject vfx_1 = GetElement("vfx_rarity_1", true);
            ShouldVFXbeActive(vfx_1, 2, cacheTypeTierValue);

            GameObject vfx_2 = GetElement("vfx_rarity_2", true);
            ShouldVFXbeActive(vfx_2, 3, cacheTypeTierValue);

            GameObject vfx_3 = GetElement("vfx_rarity_3", true);
            ShouldVFXbeActive(vfx_3, 4, cacheTypeTierValue);

            GameObject vfx_4 = GetElement("vfx_rarity_4", true);
            ShouldVFXbeActive(vfx_4, 5, cacheTypeTierValue);
        }

        // Replaces any earlier callback, so each open fires only the latest one.
        OnCacheOpened = delegate { };
        OnCacheOpened += cacheOpenedCallback;

        // Activate the open button 
        GameObject go = GetElement("open_button", true);
        if (go != null)
        {
            go.SetActive(true);
        }
    }

    /// <summary>
    /// Skips a missing element. Otherwise it shows the effect only when its index equals the tier.
    /// </summary>
    private void ShouldVFXbeActive(GameObject vfx, int vfxIndex, int cacheTypeIndex)
    {
        if(vfx != null)
        {
            if (vfxIndex == cacheTypeIndex)
            {
                vfx.SetActive(true);
            }
            else
            {
                vfx.SetActive(false);
            }
        }
    }

    /////////////////////////////////////////
    //   Supply Cache - Opening            //
    /////////////////////////////////////////
    public void OpenSupplyCache()
    {
        // The event, sound and hidden button happen even when no cache is stored. In that case
        // nothing opens and the callback is not invoked.
        OnboardingManager.Instance.RunOpenSupplyCacheEvent();

        SFXTrigger trigger = RulesManager.Instance().GetByName<SFXTrigger>("aud_ui_genericChestOpen_v1", true);
        Audio.AudioManager.Instance.PlaySFX(trigger);

        // Make open button disappear
        GameObject go = GetElement("open_button", true);
        if (go != null)
        {
            go.SetActive(false);
        }

        if (currentSupplyCache != null)
        {
            StartCoroutine(SupplyCacheOpening());
        }
    }

    /// <summary>
    /// Swaps in the opened visuals immediately, but opens the cache and fires the callback only
    /// after the wait.
    /// </summary>
    private IEnumerator SupplyCacheOpening()
    {
        GameObject go = GetElement("supply_cache_opened", true);
        if (go != null)
        {
            go.SetActive(true);
        }
        go = GetElement("supply_cache_closed", true);
        if (go != null)
        {
            go.SetActive(false);
        }

        // WaitForSeconds uses scaled time, so a time scale of 0 holds the opening here.
        yield return new WaitForSeconds(1.5f);

        // The cache opened is whatever currentSupplyCache holds after the wait, not necessarily
        // the one present when the coroutine started.
        currentSupplyCache.Open();

        OnCacheOpened();
    }
}
