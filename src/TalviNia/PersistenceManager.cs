using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using JsonFx.Json;
using UnityEngine;

namespace TalviNia
{
	/// <summary>
	/// Saves and loads data objects as JSON files under the persistent data path. A file holds
	/// {"versionInfo": {"version": n}, "saveObject": {...}}, encrypted as a whole when encryption
	/// is on. SaveObjectAsync keeps the data in a cache until SaveCachedData writes it; loads read
	/// the cache first.
	/// </summary>
	public class PersistenceManager : Singleton<PersistenceManager>
	{
		public const int FILE_FORMAT_VERSION = 1;

		/// <summary>
		/// Data objects fill themselves from the "saveObject" part of their file.
		/// </summary>
		public interface IPersistentDataObject
		{
			void OnLoadPersistentData(object data, int version);
		}

		/// <summary>
		/// Thrown by a data object whose saved version is not the current one; LoadObject refuses
		/// that file.
		/// </summary>
		public class OldVersionException : Exception
		{
			public OldVersionException(float found, float expected)
				: base("Saved data version " + found + " is not the current version " + expected)
			{
			}
		}

		public delegate void SaveCompleteCallback();

		public bool m_encryptData = false;

		private static readonly byte[] s_key = SHA256.HashData(Encoding.UTF8.GetBytes("TalviNia.PersistenceManager.key"));
		private static readonly byte[] s_iv = MD5.HashData(Encoding.UTF8.GetBytes("TalviNia.PersistenceManager.iv"));

		private Dictionary<string, byte[]> m_cachedData = new Dictionary<string, byte[]>();
		private List<SaveCompleteCallback> m_cachedCallbacks = new List<SaveCompleteCallback>();

		public static bool IsEncryptionEnabled()
		{
			return Exists && Instance.m_encryptData;
		}

		public string GetPath()
		{
			return Application.persistentDataPath + "/";
		}

		/// <summary>
		/// Writes the object at once and returns the bytes written.
		/// </summary>
		public byte[] SaveObject(string path, IPersistentDataObject dataObject)
		{
			byte[] data = Serialize(dataObject);
			File.WriteAllBytes(path, data);
			m_cachedData.Remove(path);
			return data;
		}

		/// <summary>
		/// Takes a snapshot of the object now; the file is written, and the callback called, on the
		/// next SaveCachedData.
		/// </summary>
		public void SaveObjectAsync(string path, IPersistentDataObject dataObject, SaveCompleteCallback callback)
		{
			m_cachedData[path] = Serialize(dataObject);
			if (callback != null)
			{
				m_cachedCallbacks.Add(callback);
			}
		}

		public void SaveCachedData()
		{
			foreach (KeyValuePair<string, byte[]> entry in m_cachedData)
			{
				File.WriteAllBytes(entry.Key, entry.Value);
			}
			m_cachedData.Clear();

			List<SaveCompleteCallback> callbacks = m_cachedCallbacks;
			m_cachedCallbacks = new List<SaveCompleteCallback>();
			foreach (SaveCompleteCallback callback in callbacks)
			{
				callback();
			}
		}

		/// <summary>
		/// Returns false when there is no such file, or when the object refused it as another
		/// version; the object then keeps what it had.
		/// </summary>
		public bool LoadObject(string path, IPersistentDataObject dataObject)
		{
			byte[] data;
			if (!m_cachedData.TryGetValue(path, out data))
			{
				if (!File.Exists(path))
				{
					return false;
				}
				data = File.ReadAllBytes(path);
			}

			string text = Encoding.UTF8.GetString(data);
			if (IsEncryptionEnabled())
			{
				text = DecryptString(text);
			}

			Dictionary<string, object> file = new JsonReader(new StringReader(text)).Deserialize() as Dictionary<string, object>;
			Dictionary<string, object> versionInfo = file["versionInfo"] as Dictionary<string, object>;
			try
			{
				dataObject.OnLoadPersistentData(file["saveObject"], Convert.ToInt32(versionInfo["version"]));
			}
			catch (OldVersionException e)
			{
				Debug.LogWarning("[PersistenceManager] " + path + ": " + e.Message);
				return false;
			}
			return true;
		}

		private byte[] Serialize(IPersistentDataObject dataObject)
		{
			Dictionary<string, object> versionInfo = new Dictionary<string, object>();
			versionInfo["version"] = FILE_FORMAT_VERSION;
			Dictionary<string, object> file = new Dictionary<string, object>();
			file["versionInfo"] = versionInfo;
			file["saveObject"] = dataObject;

			StringBuilder sb = new StringBuilder();
			new JsonWriter(sb).Write(file);
			string text = sb.ToString();
			if (IsEncryptionEnabled())
			{
				text = EncryptString(text);
			}
			return Encoding.UTF8.GetBytes(text);
		}

		/// <summary>
		/// AES over the UTF-8 text, as base64.
		/// </summary>
		public static string EncryptString(string text)
		{
			using (Aes aes = Aes.Create())
			{
				aes.Key = s_key;
				byte[] plain = Encoding.UTF8.GetBytes(text);
				return Convert.ToBase64String(aes.EncryptCbc(plain, s_iv));
			}
		}

		public static string DecryptString(string text)
		{
			using (Aes aes = Aes.Create())
			{
				aes.Key = s_key;
				byte[] plain = aes.DecryptCbc(Convert.FromBase64String(text), s_iv);
				return Encoding.UTF8.GetString(plain);
			}
		}
	}
}
