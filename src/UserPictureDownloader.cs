/*
 * Fetches user profile pictures one at a time and caches each on disk under
 * `Application.persistentDataPath`. `DownloadOrLoadUserPicture` answers from the cache when it can
 * and otherwise queues a `UserRequest`. `Update` then works the head of the queue each frame: it
 * starts the download, waits for it to finish, saves the result and fires the callback. Both the
 * cached image and the URL it came from are keyed by the social ID minus its first two characters.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;

public class UserPictureDownloader : Singleton<UserPictureDownloader>
{
	public delegate void UserPictureCallback(Texture picture);
	
	public class UserRequest
	{
		public enum STATE { queued, downloading }
		
		public string picURL;
		public string socialID;
	    public Texture picture;
	    public WWW userWWW;
		public STATE state;
		public UserPictureCallback callback;
	}
	
	/// <summary>
	/// This is only the starting size; `LoadImage` resizes the texture to whatever the stored image
	/// holds.
	/// </summary>
	private static int RESOLUTION = 128;
	/// <summary>
	/// Only the head of this queue is ever in flight, so pictures download strictly one after
	/// another.
	/// </summary>
	private Queue<UserRequest> requestQueue = new Queue<UserRequest>();

	/// <summary>
	/// The callback may run at once from the cache, later from `Update`, or never (empty ID,
	/// offline with nothing cached, or a failed download).
	/// </summary>
	public void DownloadOrLoadUserPicture(string picURL, string socialID, UserPictureCallback callback)
	{
	    if (string.IsNullOrEmpty(socialID))
	    {
	        return;
	    }

	    // When offline or without a URL, only a cached copy can be returned; a missing file means
	    // no callback at all.
	    if (Singleton<OnlineManager>.Instance.State == SocialWrapper.OnlineState.OFFLINE || string.IsNullOrEmpty(picURL))
	    {
	        if (DoesUserPictureExistOnDisc(socialID))
	        {
	            callback(LoadUserPictureFromDisc(socialID));
            }
				
	        return;
	    }
		
	    // A cached image counts only if it was saved from the same URL, so a changed picture URL
	    // forces a fresh download.
	    if (DoesUserPictureExistOnDisc(socialID) && picURL.Equals(GetSavedUserPictureURL(socialID)))
	    {
	        callback(LoadUserPictureFromDisc(socialID));
	        return;
	    }
		
        UserRequest request = new UserRequest();
        request.picURL = picURL;
        request.callback = callback;
        request.socialID = socialID;
        requestQueue.Enqueue(request);
	}
		                   	
	/// <summary>
	/// Each frame moves the head request one step: queued starts the download and returns, and an
	/// unfinished download just waits.
	/// </summary>
	private void Update()
	{	
		if (requestQueue.Count <= 0)
		{
			return;
		}

	    UserRequest request = requestQueue.Peek();
        if (request.state == UserRequest.STATE.queued)
        {
            StartDownload(request);
			return;
        }
		
        if (!request.userWWW.isDone)
        {
            return;
        }
		
        // The request leaves the queue whether or not it succeeded; on a WWW error nothing is
        // saved and the callback is not called.
        requestQueue.Dequeue();
        if (string.IsNullOrEmpty(request.userWWW.error))
        {
            request.picture = request.userWWW.texture;
            SaveUserPictureToDisc(request);
            request.callback(request.picture);
	    }
    }

	private void StartDownload(UserRequest request)
	{
		// Any ID containing `f:` builds a 128x128 Graph picture URL from the ID minus its first
		// two characters and ignores `picURL`.
		if (request.socialID.Contains("f:")) 
		{				
			string facebookId = request.socialID.Substring(2);
			request.userWWW = new WWW(CarnageOnlineManager.ServerURL("https://graph.facebook.com/"+facebookId+"/picture?width=128&height=128"));
		}
		else 
		{				
			request.userWWW = new WWW(request.picURL);
		}
		
		request.state = UserRequest.STATE.downloading;
	}

	private string GetSavedUserPictureURL(string socialID)
	{
		// The cache file name drops the first two characters of the social ID, so IDs shorter than
		// two characters make `Substring` throw.
		string file = socialID.Substring (2);

		if (File.Exists (Application.persistentDataPath + "/" + file + "url")) {
			using (FileStream fstream = new FileStream (Application.persistentDataPath + "/" + file + "url", FileMode.Open, FileAccess.Read)) {
				byte[] chars = new byte[fstream.Length];
				
				fstream.Read (chars, 0, chars.Length);
				fstream.Close ();
					
				return GetString (chars);
			}
		}
		
		return string.Empty;	
	}
		
	private void SaveUserPictureToDisc(UserRequest request)
	{
		string file = request.socialID.Substring(2);
									
		using (FileStream fstream = File.Create(Application.persistentDataPath+"/"+file))
		{
		    fstream.Write(request.userWWW.bytes, 0, request.userWWW.bytes.Length);
		}

		// The companion file with the `url` suffix records the source URL that
		// `GetSavedUserPictureURL` compares against.
		using (FileStream fstream = File.Create(Application.persistentDataPath+"/"+file+"url"))
		{
			byte[] picURLBytes = GetBytes(request.picURL);
		    fstream.Write(picURLBytes, 0, picURLBytes.Length);
		}
	}
		
	/// <summary>
	/// Copies the string's UTF-16 code units straight into bytes, two per character, with no
	/// encoding header; `GetString` reverses exactly this layout.
	/// </summary>
	private byte[] GetBytes(string str)
	{
        byte[] bytes = new byte[str.Length * sizeof(char)];
        System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
        return bytes;
	}
		
	private string GetString(byte[] bytes)
	{
        char[] chars = new char[bytes.Length / sizeof(char)];
        System.Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
        return new string(chars);
    }
		
		
	private bool DoesUserPictureExistOnDisc(string socialID)
	{
		string file = socialID.Substring(2);
		return File.Exists(Application.persistentDataPath+"/"+file);
	}
		
	private Texture LoadUserPictureFromDisc(string socialID)
	{
		string file = socialID.Substring(2);
		// ARGB32 without mipmaps; if no file exists the `FileStream` constructor throws, so
		// callers check `DoesUserPictureExistOnDisc` first.
		Texture2D texture = new Texture2D(RESOLUTION, RESOLUTION, TextureFormat.ARGB32, false);
		using (FileStream fstream = new FileStream (Application.persistentDataPath+"/"+file, FileMode.Open, FileAccess.Read))
		{
		    if (fstream != null)
            {
                byte[] fdata = new byte[fstream.Length];
                fstream.Read(fdata, 0, fdata.Length);
                fstream.Close();
                texture.LoadImage(fdata);
            }
		}
		return texture;
	}
}
