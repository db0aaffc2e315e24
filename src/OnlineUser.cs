/*
 * Holds one player's or friend's display data and loads their avatar on demand. GetPicture shows a
 * cached texture right away. Otherwise it starts one download through UserPictureDownloader, shows
 * the default avatar meanwhile, and queues the requesting UITexture widgets, which
 * getUserPictureCallback fills when the picture arrives.
 */
using System.Collections.Generic;
using UnityEngine;

public class OnlineUser
{
    private Texture pic;
    private OnlineUser.eFriendType m_friendType;
    public string username;
    protected bool hidden;
    private string picURL;
    public string socialID;
    /// <summary>
    /// Set when a download starts, so later requests only queue their widget instead of downloading
    /// again.
    /// </summary>
    private bool loadPending;
    public int privacySetting;
    /// <summary>
    /// -1 until a value is assigned.
    /// </summary>
    private int m_campaignLevel = -1;
    private List<UITexture> pendingLoadTextures = new List<UITexture>();

  /// <summary>
  /// Assigning a texture here also fills every queued widget, exactly as a finished download does.
  /// </summary>
  public Texture Picture
  {
    set
    {
      this.getUserPictureCallback(value);
    }
  }

  public OnlineUser.eFriendType FriendType
  {
    get
    {
      return this.m_friendType;
    }
    set
    {
      this.m_friendType = value;
    }
  }

  public bool Hidden
  {
    get
    {
      return this.hidden;
    }
    set
    {
      this.hidden = value;
    }
  }

  public string PictureURL
  {
    get
    {
      return this.picURL;
    }
    set
    {
      this.picURL = value;
    }
  }

  public int CampaignLevel
  {
    get
    {
      return this.m_campaignLevel;
    }
    set
    {
      this.m_campaignLevel = value;
    }
  }

  public OnlineUser()
  {
  }

  public static OnlineUser Factory()
  {
    return new OnlineUser();
  }

  /// <summary>
  /// The widget is deactivated and reactivated around each texture assignment. A null widget still
  /// starts the download but receives nothing.
  /// </summary>
  public void GetPicture(UITexture postLoadTexture = null)
  {
    if ((Object) this.pic != (Object) null)
    {
      if (!((Object) postLoadTexture != (Object) null))
        return;
      ((Component) ((Component) postLoadTexture).transform).gameObject.SetActive(false);
      postLoadTexture.mainTexture = this.pic;
      ((Component) ((Component) postLoadTexture).transform).gameObject.SetActive(true);
    }
    else if (!this.loadPending)
    {
      Singleton<UserPictureDownloader>.Instance.DownloadOrLoadUserPicture(this.picURL, this.socialID, new UserPictureDownloader.UserPictureCallback(this.getUserPictureCallback));
      if ((Object) postLoadTexture != (Object) null)
        this.pendingLoadTextures.Add(postLoadTexture);
      this.loadPending = true;
      if (!((Object) postLoadTexture != (Object) null))
        return;
      ((Component) ((Component) postLoadTexture).transform).gameObject.SetActive(false);
      postLoadTexture.mainTexture = Singleton<AssetManager>.Instance.GetAsset("avatar_default", "Online/") as Texture;
      ((Component) ((Component) postLoadTexture).transform).gameObject.SetActive(true);
    }
    else
    {
      if ((Object) postLoadTexture != (Object) null)
        this.pendingLoadTextures.Add(postLoadTexture);
      if (!((Object) postLoadTexture != (Object) null))
        return;
      ((Component) ((Component) postLoadTexture).transform).gameObject.SetActive(false);
      postLoadTexture.mainTexture = Singleton<AssetManager>.Instance.GetAsset("avatar_default", "Online/") as Texture;
      ((Component) ((Component) postLoadTexture).transform).gameObject.SetActive(true);
    }
  }

  /// <summary>
  /// Stores the picture, so later GetPicture calls take the cached branch. Queued widgets that have
  /// been destroyed are skipped, and the queue is then emptied.
  /// </summary>
  private void getUserPictureCallback(Texture picture)
  {
    this.pic = picture;
    foreach (UITexture texture in this.pendingLoadTextures)
    {
      if ((Object) texture != (Object) null)
        texture.mainTexture = picture;
    }
    this.pendingLoadTextures.Clear();
  }

  public delegate OnlineUser OnlineUserFactory();

  public enum eFriendType
  {
    None,
    SocialOnly,
    GameOnly,
    Both,
  }
}
