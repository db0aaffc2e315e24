/*
 * Runs HTTP calls one at a time through a queue and hands each reply to a `CallResponse` delegate.
 * The `Call` overloads wrap a URL with an optional form or raw body into a `WWWCall` and enqueue
 * it. `SendNextCall` is a coroutine that takes one call, waits with a stall timeout, dispatches
 * the reply by `FileType`, then restarts itself until the queue is empty. JSON replies go through
 * JsonFx and fall back to a hand-written scanner, `ParseJSON`, when JsonFx yields an empty
 * dictionary for non-empty text.
 */
using UnityEngine;
using System.IO;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using JsonFx.Json;

public class WWWCallHelper : MonoBehaviour
{
	/// <summary>
	/// The int is 0 (`ERR_NONE`) on success and 1 on any failure, in which case the object is null.
	/// </summary>
	public delegate void CallResponse(object response, int error);

	public const int ERR_NONE = 0;

	private Queue<WWWCall> mCallQueue = new Queue<WWWCall>();

	private class WWWCall
	{
		public WWWCall(string url, CallResponse handler, WWWForm form, FileType type = FileType.json, object contextData = null )
		{
			URL = url;
			Handler = handler;
			Form = form;
			if ( form != null ) {
				Headers = form.headers;
			}
			ResponseFileType = type;
			ContextData = contextData;
		}

		public WWWCall(string url, CallResponse handler, byte[] body, Hashtable headers, FileType type = FileType.json, object contextData = null)
		{
			URL = url;
			Handler = handler;
			Body = body;
			Headers = headers;
			ResponseFileType = type;
			ContextData = contextData;
		}

		public CallResponse Handler
		{
			get;
			set;
		}

		public object ContextData
		{
			get;
			set;
		}
		
		public string URL
		{
			get;
			set;
		}
		
		public long ID
		{
			get;
			set;
		}
		
		public WWWForm Form
		{
			get;
			set;
		}

		public byte[] Body
		{
			get;
			private set;
		}

		public Hashtable Headers
		{
			get;
			private set;
		}

		public FileType ResponseFileType
		{
			get;
			private set;
		}
	}

	public enum FileType
	{
		assetbundle,
		json,
		text,
	}

	public Dictionary<string, object> ParseJSON(string json)
	{
		int end;
		return ParseJSON(json, 0, out end);
	}

	/// <summary>
	/// Scans from `start` and returns at the matching `}`, reporting its index in `end`; all scalar
	/// values stay strings. For example, `{"a":"x","b":[1,2]}` gives a → "x" and b → ["1","2"]: `:`
	/// turns the token into the key, and `,`, `]` or `}` stores the value.
	/// </summary>
	private Dictionary<string, object> ParseJSON(string json, int start, out int end)
	{
	    Dictionary<string, object> parsedDictionary = new Dictionary<string, object>();
	    bool escaped = false;
	    bool escapedJustNow = false;
	    bool inString = false;
	    string currentKey = null;
	    int endLocation;
	    StringBuilder currentToken = new StringBuilder();
	    Dictionary<string, object> currentDict = null;
	    List<object> arrayData = null;
	    Regex unicodeRegex = new Regex(@"\\u([0-9a-z]{4})", RegexOptions.IgnoreCase);
	    int nullCount = 0;

	    for (int k = start; k < json.Length; k++)
	    {
	        char currentChar = json[k];

	        // A backslash sets `escaped`, and via `escapedJustNow` it is cleared after exactly one
	        // more character, so that character is appended literally instead of acting as a quote
	        // or delimiter.
	        if (currentChar == '\\')
	        {
	            escaped = !escaped;
	        }
			
	        if (!escaped)
	        {
	            if (currentChar == '\"')
	            {
	                inString = !inString;
	                // Inside an array, a closing quote stores the string item at once; unquoted
	                // items wait for `,` or `]`.
	                if (!inString && arrayData != null)
	                {
						arrayData.Add(DecodeString(unicodeRegex, currentToken.ToString()));
	                    currentToken.Length = 0;
	                }
	                continue;
	            }

	            if (!inString)
	            {
	                switch (currentChar)
	                {
	                // The opening brace at `start` belongs to this call. A later brace recurses,
	                // and `k` jumps to the child's closing brace, so the loop's increment resumes
	                // just past it.
	                case '{':
	                    if (k != start)
	                    {
	                        currentDict = ParseJSON(json, k, out endLocation);
	                        if (arrayData != null)
	                        {
	                            arrayData.Add(currentDict);
	                        }
	                        else
	                        {
	                            parsedDictionary.Add(currentKey, currentDict);
	                            currentKey = null;
	                        }
	                        k = endLocation;
	                    }
	                    continue;
	                case '}':
	                    end = k;
	                    if (currentKey != null)
	                    {
	                        if (arrayData != null)
	                        {
	                            parsedDictionary.Add(currentKey, arrayData);
	                        }
	                        else
	                        {
	                            parsedDictionary.Add(currentKey, DecodeString(unicodeRegex, currentToken.ToString()));
	                        }
	                    }
	                    return parsedDictionary;
	                case '[':
	                    arrayData = new List<object>();
	                    continue;
	                case ']':
	                    // Arrays with no key, such as a top-level array, are stored as "array0",
	                    // "array1" and so on.
	                    if (currentKey == null)
	                    {
	                        currentKey = "array" + nullCount;
	                        nullCount++;
	                    }
					
	                    if (arrayData != null && currentToken.Length > 0)
	                    {
	                        arrayData.Add(currentToken.ToString());
	                        currentToken.Length = 0;
	                    }
	                    parsedDictionary.Add(currentKey, arrayData);
	                    arrayData = null;
	                    currentKey = null;
	                    continue;
	                case ',':
	                    if (arrayData == null && currentKey != null)
	                    {
	                        parsedDictionary.Add(currentKey, DecodeString(unicodeRegex, currentToken.ToString()));
	                        currentKey = null;
	                        currentToken.Length = 0;
	                    }
	                    if (arrayData != null && currentToken.Length > 0)
	                    {
	                        arrayData.Add(currentToken.ToString());
	                        currentToken.Length = 0;
	                    }
	                    continue;
	                case ':':
	                    currentKey = DecodeString(unicodeRegex, currentToken.ToString());
	                    currentToken.Length = 0;
	                    continue;
	                }
	            }
	        }
	        currentToken.Append(currentChar);
			
	        if (escapedJustNow)
	        {
	            escaped = false;
	        }

	        escapedJustNow = escaped ? true : false;
	    }

	    end = json.Length - 1;
	    return parsedDictionary;
	}
	
	private string DecodeString(Regex regex, string str)
	{
		return Regex.Unescape(regex.Replace(str, (Match match) => char.ConvertFromUtf32(Int32.Parse(match.Groups[1].Value, System.Globalization.NumberStyles.HexNumber))));
	}

	/// <summary>
	/// A plain GET whose reply is read as JSON.
	/// </summary>
	public void Call(string url, CallResponse handler)
	{
		Enqueue(new WWWCall(url, handler, (WWWForm)null));
	}

	public void Call(string url, CallResponse handler, WWWForm form, FileType type = FileType.json, object contextData = null)
	{		
		Enqueue(new WWWCall(url, handler, form, type, contextData));
	}

	public void Call(string url, CallResponse handler, byte[] body, Hashtable headers, FileType type = FileType.json, object contextData = null)
	{
		Enqueue(new WWWCall(url, handler, body, headers, type, contextData));
	}

	private void Enqueue(WWWCall call)
	{
		mCallQueue.Enqueue(call);
		// A new coroutine is started only when the queue was empty and idle; otherwise the running
		// chain will reach this call.
		if (mCallQueue.Count == 1 && !m_bIsDownloading)
		{
			StartCoroutine(SendNextCall());
		}
	}
	
	private WWW MakeWWW(WWWCall call)
	{
		if (call.Form == null && call.Body == null)
		{
			return new WWW(call.URL);
		}
		else if (call.Body == null)
		{
			return new WWW(call.URL, call.Form);
		}
		else
		{
			return new WWW(call.URL, call.Body, call.Headers);
		}
	}

	private void ProcessJSon(WWWCall call, string text, int counter)
	{
	    JsonReader jsonReader = null;
	    object jsonData = null;
	    int jsonError = 0;
		
	    try
	    {
	        jsonReader = new JsonReader(new StringReader(text));
	    }
	    catch (Exception)
	    {
	        jsonError = 1;
	    }
		
	    try
	    {
	        // If the reader could not be built, `jsonReader` is null and this throws, so both
	        // failures end as error 1.
	        jsonData = jsonReader.Deserialize();

			// An empty dictionary from non-empty text is treated as a JsonFx miss and reparsed
			// with `ParseJSON`.
			if (!String.IsNullOrEmpty(text) && jsonData is Dictionary<string, object> && ((Dictionary<string,object>)jsonData).Count == 0) {
				jsonData = ParseJSON(text);
			}
			
	    }
	    catch (Exception)
	    {
	        jsonError = 1;
	        jsonData = null;
	    }
	    finally
	    {
	        // The handler runs in `finally`, so it is called exactly once whether parsing
	        // succeeded or not.
	        if (call.Handler != null)
	        {
	            call.Handler(jsonData, jsonError);
	        }
	    }
	}

	IEnumerator SendNextCall()
	{
		if (mCallQueue.Count > 0)
		{
			int counter = (int)(UnityEngine.Random.value * 100000);

		    WWWCall call = mCallQueue.Dequeue();
						
		    float m_elapsedTime = 0;
		    float m_timeout = 10;
		    int m_prevBytesDownloaded = 0;

		    WWW www = MakeWWW(call);
		    m_bIsDownloading = true;

		    // yield until the download is done or has timed out
		    while (www != null && !www.isDone)
		    {
		        m_elapsedTime += Time.deltaTime;

		        // if timeout reached and no new bytes downloaded
		        if (m_elapsedTime >= m_timeout)
		        {
		            // Every 10 seconds of frame time, progress is compared with the previous
		            // check; a download that gained no bytes in that window is dropped.
		            if (www.bytesDownloaded == m_prevBytesDownloaded)
		            {
		                Debug.Log("Download exceeded timed out duration.  Download Cancelled: " + www.url);
		                StopCoroutine("SendNextCall");
		                www.Dispose();
		                www = null;
		                m_elapsedTime = 0;
		                m_prevBytesDownloaded = 0;
		                m_bIsDownloading = false;
		                break;
		            }
		            m_elapsedTime = 0;
		            m_prevBytesDownloaded = www.bytesDownloaded;
		        }
		        yield return null;
		    }
		    m_bIsDownloading = false;

		    // A timed-out call leaves `www` null and falls to the failure branch, so its handler
		    // still gets (null, 1).
		    if (www != null && string.IsNullOrEmpty(www.error))
		    {
		        if (call.Handler != null)
		        {
		            switch (call.ResponseFileType)
		            {
		                case FileType.json:
		                    ProcessJSon(call, www.text, counter);
		                    break;
		                case FileType.text:
		                    call.Handler(www.text, 0);
		                    break;
		                // The dictionary holds the bundle and raw bytes, plus `ContextData` under
		                // "savePath" when one was given.
		                case FileType.assetbundle:
		                    Dictionary<string, object> wwwDict = new Dictionary<string, object>();
		                    wwwDict.Add("AssetBundle", www.assetBundle);
		                    wwwDict.Add("bytes", www.bytes);
                            if(call.ContextData != null)
                            {
                                wwwDict.Add("savePath", call.ContextData);
                            }
		                    call.Handler(wwwDict, 0);
		                    break;
		            }
		        }
		    }
		    else
		    {
		        if (call.Handler != null)
		        {
		            call.Handler(null, 1);
		        }
		    }

		    // Each finished call starts the next coroutine; with an empty queue it ends at once,
		    // and `Enqueue` restarts the chain.
		    StartCoroutine(SendNextCall());
		}
	}
	
	/// <summary>
	/// Static, so the busy flag is shared by every `WWWCallHelper` instance, and one instance's
	/// download holds off another's start.
	/// </summary>
	public static bool m_bIsDownloading = false;
}
