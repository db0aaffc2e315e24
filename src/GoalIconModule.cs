/*
 * Shows either a medal sprite or a user's avatar in one icon slot. Awake must run first, since it
 * looks up the MEDAL sprite controller and the AVATAR texture. Each medal method hides the avatar
 * texture. ShowUserAvatar hides the medal sprites and asks the user to load its picture into the
 * texture.
 */
using static SocialWrapper;
using UnityEngine;

public class GoalIconModule : ModuleContext 
{
    
    UITexture m_texture;
    SpriteController m_spriteController;
    
    public GoalIconModule()
    {}
    
    public override void Awake()
    {
        base.Awake();
        m_spriteController = GetSpriteController("MEDAL");
        m_texture = GetElement<UITexture>("AVATAR");
    }
    
    public void ShowBronzeMedal()
    {
        m_spriteController.SetSprite("BRONZE");
        m_texture.enabled = false;
    }
    
    public void ShowSilverMedal()
    {
        m_spriteController.SetSprite("SILVER");
        m_texture.enabled = false;
    }
    
    public void ShowGoldMedal()
    {
        m_spriteController.SetSprite("GOLD");
        m_texture.enabled = false;
    }
    
    public void ShowUserAvatar(OnlineUser user)
    {
        m_spriteController.HideAllSprites();
        user.GetPicture(m_texture);
    }
}
